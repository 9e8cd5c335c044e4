using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
namespace com.lanritro.nirvana.nAdminAPI.apps.tests
{
	/// <summary>Runs the built naddqueueacl and the stand-in realm as processes, as their users do.</summary>
	public class addqueueacltests
	{
		/// <summary>
		/// These are the first four of the eight rights, and they are false in every expected
		/// entry. Only peek, push, purge and pop differ between the cases.
		/// </summary>
		private const string rights = " list_acl=False modify_acl=False full=False last_eid=False";
		private static Process start(string p_dll, params string[] p_args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			// The dll is looked up in the test output directory, so both programs must be built
			// there.
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, p_dll));
			p_args.ToList().ForEach(info.ArgumentList.Add);
			return Process.Start(info);
		}
		private static int freePort()
		{
			// Port 0 lets the OS pick an unused loopback port, which is read back and released for
			// the realm or for the refusal case.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
		private static (int, string) tool(params string[] p_args)
		{
			using (Process process = start("naddqueueacl.dll", p_args))
			{
				// Output is read to the end before waiting for exit, so the child cannot stall on
				// a full stdout pipe.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return (process.ExitCode, output);
			}
		}
		/// <summary>Starts the realm on a free port and returns once it listens.</summary>
		private static Process realm(string p_allow, out string p_rname)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "name europe\nallow " + p_allow + "\nqueue /eu/orders\nchannel /eu/orders\nqueue /stock\nrealm /remote\nqueue /remote/jobs\n");
			int port = freePort();
			p_rname = "tcp://localhost:" + port;
			Process process = start("stubs.dll", port.ToString(), file);
			// This blocks until the realm prints its listening line, which comes only after it has
			// read the file and started listening. That makes it fine to delete the file and
			// connect right away.
			process.StandardOutput.ReadLine();
			File.Delete(file);
			return process;
		}
		/// <summary>Stops the realm and returns the ACL entries it printed.</summary>
		private static string[] entries(Process p_realm)
		{
			p_realm.Kill();
			// Killing the realm ends its output, so ReadToEnd returns everything it printed.
			string[] lines = p_realm.StandardOutput.ReadToEnd().Split('\n');
			p_realm.Dispose();
			return lines.Where(line => line.StartsWith("ACL ")).ToArray();
		}
		[Fact]
		public void grantsNamedRightsToMatchingQueueOnly()
		{
			Process process = realm("*", out string rname);
			string output = tool(rname, "alice", "box1", "/eu/orders", "push", "pop").Item2;
			string nestedOutput = tool(rname, "alice", "box1", "/remote/jobs", "peek").Item2;
			// The user is named pop, and the expected entry has pop=False, so a user name is not
			// taken as a right. /eu/orders is both a queue and a channel, but only the queue entry
			// is expected.
			tool(rname, "pop", "box1", "/stock", "push");
			Assert.Equal(new[] { "ACL queue /eu/orders alice@box1" + rights + " peek=False push=True purge=False pop=True", "ACL queue /remote/jobs alice@box1" + rights + " peek=True push=False purge=False pop=False", "ACL queue /stock pop@box1" + rights + " peek=False push=True purge=False pop=False" }, entries(process));
			Assert.Contains("Added ACL for orders in realm europe\n", output);
			Assert.Contains("Added ACL for jobs in realm remote\n", nestedOutput);
		}
		[Fact]
		public void fewerThanFourArgumentsPrintUsage()
		{
			(int code, string output) = tool("tcp://localhost:9000", "alice", "box1");
			Assert.Equal(1, code);
			Assert.StartsWith("Usage", output);
		}
		[Fact]
		public void subjectNotAllowedIsRefused()
		{
			Process process = realm("bob@elsewhere", out string rname);
			string output = tool(rname, "alice", "box1", "/eu/orders", "push").Item2;
			Assert.Empty(entries(process));
			Assert.Contains("User not authorised on this node " + rname, output);
		}
		[Fact]
		public void errorsArePrintedWithTheirExitCodes()
		{
			Process process = realm("*", out string rname);
			(int code, string output) = tool(rname, "", "box1", "/eu/orders", "push");
			Assert.Empty(entries(process));
			// An empty user name still exits with 0, and the message is printed instead.
			Assert.Equal(0, code);
			Assert.Contains("An ACL entry needs a user name and a host\n", output);
			(code, output) = tool("tcp://localhost:" + freePort(), "alice", "box1", "/eu/orders");
			Assert.Equal(1, code);
			Assert.Contains("refused", output);
		}
	}
}
