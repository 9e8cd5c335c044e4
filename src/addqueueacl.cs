/*
 * Connects to a realm given on the command line, walks its whole namespace tree, and adds a new
 * ACL entry for a user@host subject to each non-channel leaf whose absolute path equals the given
 * queue name. The constructor drives everything in order: getOptions fills the subject, queue name
 * and permission flags, dump prints the intended flags, and searchNode and searchNodes recurse
 * through containers and nested realms. For each match, setQueue builds an entry through
 * createNewACLEntry and setPermissions, adds it and prints it. The flags are instance fields, set
 * once during parsing and read for every entry created afterwards.
 */
using System;
using System.Collections;
using com.lanritro.nirvana.client;
namespace com.lanritro.nirvana.nAdminAPI.apps
{
	public class addqueueacl
	{
		/// <summary>
		/// Set only by getOptions, and name and host also by setSubject. The boolean flags start
		/// false, so a permission is granted only when its keyword appears on the command line.
		/// </summary>
		private string realm;
		private string name;
		private string host;
		private bool canListAcl;
		private bool canModifyAcl;
		private bool fullPrivileges;
		private bool canGetLastEid;
		private bool canPeek;
		private bool canPush;
		private bool canPurge;
		private bool canPop;
		private nSessionAttributes attr;
		private string queueName;
		private nRealmNode node;
		/// <summary>
		/// All work runs inside the constructor: parse, connect, wait, print, search and close. An
		/// exception that reaches it is printed as its message and the process exits with code 1.
		/// </summary>
		public addqueueacl(string[] args)
		{
			try
			{
				getOptions(args);
				Console.WriteLine("Connecting to " + realm);
				attr = new nSessionAttributes(realm);
				node = new nRealmNode(attr);
				// When this check fails the constructor returns without searching or closing, and
				// Main still exits with code 0.
				if (!node.isAuthorised())
				{
					Console.WriteLine("User not authorised on this node " + realm);
					return;
				}
				// Write, not WriteLine, so "finished" lands on the same console line once the wait
				// returns.
				Console.Write("waiting for namepsace construction..... ");
				node.waitForEntireNameSpace();
				Console.WriteLine("finished");
				dump();
				searchNode(node);
				node.close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				Environment.Exit(1);
			}
		}
		/// <summary>
		/// Builds a fresh entry for every matched queue. Exceptions are printed and swallowed here,
		/// so one failing queue does not stop the walk over the rest of the tree.
		/// </summary>
		public virtual void setQueue(nRealmNode p_node, nLeafNode p_leaf)
		{
			try
			{
				Console.WriteLine("Creating new entry for " + name + "@" + host);
				nChannelACLEntry entry = createNewACLEntry(name, host);
				p_leaf.addACLEntry(entry);
				Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
				Console.WriteLine("Added ACL for " + p_leaf.Name + " in realm " + p_node.Name);
				Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
				dump(entry);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
		/// <summary>
		/// Depth-first walk. Every leaf's path is printed, whether or not it matches. A match needs
		/// exact, case-sensitive equality with the full absolute path, so an argument of "/a/q"
		/// matches only the leaf whose getAbsolutePath returns "/a/q". The leaf must also not be a
		/// channel. Containers are walked with the same p_node, so the "in realm" message names the
		/// enclosing realm, while a nested realm starts its own searchNode.
		/// </summary>
		private void searchNodes(nRealmNode p_node, IEnumerator p_nodes)
		{
			while (p_nodes.MoveNext())
			{
				object child = p_nodes.Current;
				if (child is nLeafNode)
				{
					nLeafNode leaf = (nLeafNode)child;
					string currentQueue = leaf.getAbsolutePath();
					Console.WriteLine("Found queue " + currentQueue);
					if (!leaf.isChannel() && currentQueue.Equals(queueName))
					{
						setQueue(p_node, leaf);
					}
				}
				else
				{
					if (child is nRealmNode)
					{
						searchNode((nRealmNode)child);
					}
					else
					{
						if (child is nContainer)
						{
							nContainer container = (nContainer)child;
							searchNodes(p_node, container.getNodes());
						}
					}
				}
			}
		}
		/// <summary>
		/// The try isolates each realm. An exception inside one realm's subtree is printed, ends
		/// the walk of that subtree only, and lets the caller continue with the next sibling.
		/// </summary>
		private void searchNode(nRealmNode p_node)
		{
			try
			{
				searchNodes(p_node, p_node.getNodes());
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
		/// <summary>
		/// Returns null when the nChannelACLEntry constructor or setPermissions throws
		/// nAdminIllegalArgumentException. Any other exception passes up to setQueue's catch.
		/// </summary>
		public virtual nChannelACLEntry createNewACLEntry(string p_name, string p_host)
		{
			nChannelACLEntry aclEntry = null;
			try
			{
				aclEntry = new nChannelACLEntry(p_name, p_host);
				setPermissions(aclEntry);
			}
			catch (nAdminIllegalArgumentException e)
			{
				Console.WriteLine(e.Message);
			}
			return aclEntry;
		}
		/// <summary>
		/// Replaces the subject that later setQueue calls use for the entries they create.
		/// </summary>
		public virtual void setSubject(string p_name, string p_host)
		{
			name = p_name;
			host = p_host;
		}
		/// <summary>
		/// Writes every flag, false ones included. Peek maps to setRead and push to setWrite.
		/// </summary>
		public virtual void setPermissions(nChannelACLEntry aclEntry)
		{
			aclEntry.setList(canListAcl);
			aclEntry.setModify(canModifyAcl);
			aclEntry.setFullPrivileges(fullPrivileges);
			aclEntry.setGetLastEID(canGetLastEid);
			aclEntry.setRead(canPeek);
			aclEntry.setWrite(canPush);
			aclEntry.setPurge(canPurge);
			aclEntry.setPop(canPop);
		}
		/// <summary>
		/// Reads the values back from the entry, so it shows what the entry holds after
		/// setPermissions, not the parsed flags.
		/// </summary>
		public virtual void dump(nChannelACLEntry entry)
		{
			Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
			Console.WriteLine("List ACL                 : " + entry.canList());
			Console.WriteLine("Set ACL                  : " + entry.canModify());
			Console.WriteLine("Full Privileges          : " + entry.hasFullPrivileges());
			Console.WriteLine("Get Last EID             : " + entry.canGetLastEID());
			Console.WriteLine("Peek queue               : " + entry.canRead());
			Console.WriteLine("Push to queue            : " + entry.canWrite());
			Console.WriteLine("Purge queue              : " + entry.canPurge());
			Console.WriteLine("Pop queue                : " + entry.canPop());
			Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
		}
		public virtual void dump()
		{
			Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
			Console.WriteLine("ACL will be set to.... ");
			Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
			Console.WriteLine("List ACL                 : " + canListAcl);
			Console.WriteLine("Set ACL                  : " + canModifyAcl);
			Console.WriteLine("Full Privileges          : " + fullPrivileges);
			Console.WriteLine("Get Last EID             : " + canGetLastEid);
			Console.WriteLine("Peek queue               : " + canPeek);
			Console.WriteLine("Push to queue            : " + canPush);
			Console.WriteLine("Purge queue              : " + canPurge);
			Console.WriteLine("Pop queue                : " + canPop);
			Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
		}
		/// <summary>
		/// Fewer than four arguments prints the usage text and exits with code 1 at once, so none
		/// of the following assignments run. The four required arguments are positional: realm,
		/// user, host and queue path, in that order.
		/// </summary>
		public virtual void getOptions(string[] args)
		{
			if (args == null || args.Length < 4)
			{
				Usage();
				Environment.Exit(1);
			}
			realm = args[0];
			if (realm == null)
			{
				Usage();
				Environment.Exit(1);
			}
			name = args[1];
			if (name == null)
			{
				Usage();
				Environment.Exit(1);
			}
			host = args[2];
			if (host == null)
			{
				Usage();
				Environment.Exit(1);
			}
			queueName = args[3];
			if (queueName == null)
			{
				Usage();
				Environment.Exit(1);
			}
			// The scan covers only the arguments after the four required ones, so a user, host,
			// realm or queue named like a keyword (e.g. "pop") grants nothing. Unknown words are
			// ignored without error, and repeats are harmless.
			for (int i = 4; i < args.Length; i++)
			{
				if (args[i].Equals("list_acl"))
				{
					canListAcl = true;
				}
				else
				{
					if (args[i].Equals("modify_acl"))
					{
						canModifyAcl = true;
					}
					else
					{
						if (args[i].Equals("full"))
						{
							fullPrivileges = true;
						}
						else
						{
							if (args[i].Equals("last_eid"))
							{
								canGetLastEid = true;
							}
							else
							{
								if (args[i].Equals("peek"))
								{
									canPeek = true;
								}
								else
								{
									if (args[i].Equals("push"))
									{
										canPush = true;
									}
									else
									{
										if (args[i].Equals("purge"))
										{
											canPurge = true;
										}
										else
										{
											if (args[i].Equals("pop"))
											{
												canPop = true;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Exits with code 0 after the constructor returns, even when authorisation failed or no
		/// queue matched. Only the constructor's catch produces code 1.
		/// </summary>
		private static void Main(string[] args)
		{
			new addqueueacl(args);
			Environment.Exit(0);
		}
		private static void Usage()
		{
			Console.WriteLine("Usage ...\n");
			Console.WriteLine("naddqueueacl <rname> <user> <host> <queue name> [list_acl] [modify_acl] [full] [peek] [push] [purge] [pop]\n");
			Console.WriteLine("<Required Arguments> \n");
			Console.WriteLine("<rname> - the rname of the server to connect to");
			Console.WriteLine("<user> - User name parameter for the queue to add the ACL entry to");
			Console.WriteLine("<host> - Host name parameter for the queue to add the ACL entry to");
			Console.WriteLine("<queue name> - Queue name parameter for the queue to add the ACL entry to");
			Console.WriteLine("\n[Optional Arguments] \n");
			Console.WriteLine("[list_acl] - Specifies that the list acl permission should be added");
			Console.WriteLine("[modify_acl] - Specifies that the modify acl permission should be added");
			Console.WriteLine("[full] - Specifies that the full permission should be added");
			Console.WriteLine("[peek] - Specifies that the peak permission should be added");
			Console.WriteLine("[push] - Specifies that the push permission should be added");
			Console.WriteLine("[purge] - Specifies that the purge permission should be added");
			Console.WriteLine("[pop] - Specifies that the pop permission should be added");
		}
	}
}
