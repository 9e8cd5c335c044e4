// Stand-in for the realm server that naddqueueacl administers: reads a namespace file, listens on
// 127.0.0.1 and serves one client after another, keeping the ACL entries it is given in memory.
// Usage: dotnet run --project stubs -- <port> <namespace file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
namespace com.lanritro.nirvana.stubs
{
	public class realmServer
	{
		private static readonly string[] rightNames = { "list_acl", "modify_acl", "full", "last_eid", "peek", "push", "purge", "pop" };
		/// <summary>
		/// The file holds "name <realm name>", "allow <user@host>" lines ("allow *" allows anyone) and
		/// "queue|channel|realm <absolute path>" lines, parents first.
		/// </summary>
		private static void Main(string[] args)
		{
			string name = "";
			List<string> allowed = new List<string>();
			List<string> nodes = new List<string>();
			Dictionary<string, List<string>> acls = new Dictionary<string, List<string>>();
			foreach (string line in File.ReadAllLines(args[1]))
			{
				string[] parts = line.Trim().Split(' ', 2);
				if (parts[0] == "name")
				{
					name = parts[1];
				}
				else if (parts[0] == "allow")
				{
					allowed.Add(parts[1]);
				}
				else if (parts[0] == "queue" || parts[0] == "channel" || parts[0] == "realm")
				{
					nodes.Add(line.Trim());
					acls[line.Trim()] = new List<string>();
				}
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("Realm " + name + " listening on 127.0.0.1:" + args[0]);
			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
					try
					{
						for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
						{
							// hello <subject>, list, or acl <node> <user> <host> <eight rights>, tab separated
							string[] parts = line.Split('\t');
							if (parts[0] == "hello")
							{
								writer.WriteLine((allowed.Contains("*") || allowed.Contains(parts[1])) + "\t" + name);
							}
							else if (parts[0] == "list")
							{
								nodes.ForEach(writer.WriteLine);
								writer.WriteLine(".");
							}
							else if (parts[0] == "acl" && parts.Length == 12 && acls.ContainsKey(parts[1]))
							{
								string entry = parts[1] + " " + parts[2] + "@" + parts[3];
								for (int i = 0; i < rightNames.Length; i++)
								{
									entry += " " + rightNames[i] + "=" + parts[4 + i];
								}
								acls[parts[1]].Add(entry);
								Console.WriteLine("ACL " + entry);
								writer.WriteLine("ok");
							}
							else
							{
								writer.WriteLine("error\tUnknown request or node: " + line);
							}
						}
					}
					catch (IOException e)
					{
						Console.WriteLine(e.Message);
					}
				}
			}
		}
	}
}
