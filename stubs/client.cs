// Stand-in for the realm server's admin client library: only the classes and members that
// naddqueueacl calls. They talk plain text lines over TCP to the stand-in realm in realm.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
namespace com.lanritro.nirvana.client
{
	public class nSessionAttributes
	{
		public string Host { get; }
		public int Port { get; }
		/// <summary>Takes host and port from an rname such as tcp://localhost:9000.</summary>
		public nSessionAttributes(string p_rname)
		{
			Uri uri;
			if (!Uri.TryCreate(p_rname, UriKind.Absolute, out uri) || uri.Port < 1)
			{
				throw new ArgumentException("Malformed rname " + p_rname + ", expected such as tcp://localhost:9000");
			}
			Host = uri.Host;
			Port = uri.Port;
		}
	}
}
namespace com.lanritro.nirvana.nAdminAPI
{
	public class nAdminIllegalArgumentException : Exception
	{
		public nAdminIllegalArgumentException(string p_message) : base(p_message)
		{
		}
	}
	public class nContainer
	{
		internal List<object> nodes = new List<object>();
		public string Name { get; internal set; }
		public IEnumerator getNodes()
		{
			return nodes.GetEnumerator();
		}
	}
	public class nRealmNode : nContainer
	{
		private TcpClient client;
		private StreamReader reader;
		private StreamWriter writer;
		private bool authorised;
		internal nRealmNode()
		{
		}
		/// <summary>Connects and tells the realm which subject (user@host) runs this process.</summary>
		public nRealmNode(com.lanritro.nirvana.client.nSessionAttributes p_attr)
		{
			client = new TcpClient(p_attr.Host, p_attr.Port);
			reader = new StreamReader(client.GetStream());
			writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
			string[] reply = request("hello\t" + Environment.UserName + "@" + Dns.GetHostName()).Split('\t', 2);
			authorised = reply[0] == bool.TrueString;
			Name = reply[1];
		}
		public bool isAuthorised()
		{
			return authorised;
		}
		/// <summary>Sends one line (none when null) and returns the realm's next answer; an error answer throws with its message.</summary>
		internal string request(string p_line)
		{
			if (p_line != null)
			{
				writer.WriteLine(p_line);
			}
			string reply = reader.ReadLine();
			if (reply == null)
			{
				throw new IOException("The realm closed the connection");
			}
			if (reply.StartsWith("error\t"))
			{
				throw new InvalidOperationException(reply.Substring(6));
			}
			return reply;
		}
		/// <summary>Builds the whole tree from the realm's listing of "kind /absolute/path" lines.</summary>
		public void waitForEntireNameSpace()
		{
			Dictionary<string, nContainer> containers = new Dictionary<string, nContainer> { { "", this } };
			for (string line = request("list"); line != "."; line = request(null))
			{
				string[] parts = line.Split(' ', 2);
				int slash = parts[1].LastIndexOf('/');
				nContainer parent = findContainer(containers, parts[1].Substring(0, slash));
				if (parts[0] == "realm")
				{
					containers[parts[1]] = new nRealmNode { Name = parts[1].Substring(slash + 1) };
					parent.nodes.Add(containers[parts[1]]);
				}
				else
				{
					parent.nodes.Add(new nLeafNode(this, parts[0], parts[1]));
				}
			}
		}
		private static nContainer findContainer(Dictionary<string, nContainer> p_containers, string p_path)
		{
			nContainer found;
			if (!p_containers.TryGetValue(p_path, out found))
			{
				int slash = p_path.LastIndexOf('/');
				found = new nContainer { Name = p_path.Substring(slash + 1) };
				findContainer(p_containers, p_path.Substring(0, slash)).nodes.Add(found);
				p_containers[p_path] = found;
			}
			return found;
		}
		public void close()
		{
			client.Close();
		}
	}
	public class nLeafNode
	{
		private nRealmNode connection;
		private string kind;
		private string path;
		internal nLeafNode(nRealmNode p_connection, string p_kind, string p_path)
		{
			connection = p_connection;
			kind = p_kind;
			path = p_path;
		}
		public string Name
		{
			get { return path.Substring(path.LastIndexOf('/') + 1); }
		}
		public string getAbsolutePath()
		{
			return path;
		}
		public bool isChannel()
		{
			return kind == "channel";
		}
		public void addACLEntry(nChannelACLEntry p_entry)
		{
			connection.request(string.Join("\t", "acl", kind + " " + path, p_entry.name, p_entry.host, string.Join("\t", p_entry.rights)));
		}
	}
	/// <summary>A subject (user name and host) and its eight rights, in the order the realm prints them.</summary>
	public class nChannelACLEntry
	{
		internal string name;
		internal string host;
		internal bool[] rights = new bool[8];
		public nChannelACLEntry(string p_name, string p_host)
		{
			if (string.IsNullOrEmpty(p_name) || string.IsNullOrEmpty(p_host))
			{
				throw new nAdminIllegalArgumentException("An ACL entry needs a user name and a host");
			}
			name = p_name;
			host = p_host;
		}
		public void setList(bool p_flag)
		{
			rights[0] = p_flag;
		}
		public void setModify(bool p_flag)
		{
			rights[1] = p_flag;
		}
		public void setFullPrivileges(bool p_flag)
		{
			rights[2] = p_flag;
		}
		public void setGetLastEID(bool p_flag)
		{
			rights[3] = p_flag;
		}
		public void setRead(bool p_flag)
		{
			rights[4] = p_flag;
		}
		public void setWrite(bool p_flag)
		{
			rights[5] = p_flag;
		}
		public void setPurge(bool p_flag)
		{
			rights[6] = p_flag;
		}
		public void setPop(bool p_flag)
		{
			rights[7] = p_flag;
		}
		public bool canList()
		{
			return rights[0];
		}
		public bool canModify()
		{
			return rights[1];
		}
		public bool hasFullPrivileges()
		{
			return rights[2];
		}
		public bool canGetLastEID()
		{
			return rights[3];
		}
		public bool canRead()
		{
			return rights[4];
		}
		public bool canWrite()
		{
			return rights[5];
		}
		public bool canPurge()
		{
			return rights[6];
		}
		public bool canPop()
		{
			return rights[7];
		}
	}
}
