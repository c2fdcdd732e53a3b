// Stand-in for the messaging client and admin API that naddrealmacl calls, and for the realm servers
// behind it, which can't be had here. Only the members that the program calls are written.
//
// A realm server is a text file: the rname nsp://host:port is the file host_port in the folder named
// by the environment setting REALMS_DIR (default: the current folder). Its lines, words split on spaces:
//   name <realm name>                         the realm's Name
//   acl <user>@<host> <word>...               one ACL entry, in the program's own permission words
//   node <rname> [<container>/<container>...] a realm in this realm's namespace, inside those nested
//                                             containers, or at the top where there is no path
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.lanritro.nirvana.client;

namespace com.lanritro.nirvana.client
{
	/// <summary>The rname of the realm server to connect to</summary>
	public class nSessionAttributes
	{
		/// <summary>The parsed rname</summary>
		public readonly Uri rname;

		/// <summary>Parses rname as a URI; a malformed one throws</summary>
		public nSessionAttributes(String p_rname)
		{
			rname = new Uri(p_rname);
		}
	}
}

namespace com.lanritro.nirvana.nAdminAPI
{
	/// <summary>Thrown for an illegal argument to the admin API</summary>
	public class nAdminIllegalArgumentException : Exception
	{
		public nAdminIllegalArgumentException(String message) : base(message)
		{
		}
	}

	/// <summary>A node of a namespace that holds other nodes: realm nodes and containers</summary>
	public class nContainer
	{
		/// <summary>The child nodes, in the order they were placed</summary>
		internal readonly List<Object> children = new List<Object>();

		/// <summary>The node's name</summary>
		public String Name { get; protected set; }

		internal nContainer(String p_name)
		{
			Name = p_name;
		}

		/// <summary>Returns an enumerator over the node's children</summary>
		public IEnumerator getNodes()
		{
			return children.GetEnumerator();
		}
	}

	/// <summary>A realm server, read from and written to its file</summary>
	public class nRealmNode : nContainer
	{
		/// <summary>The realm's file</summary>
		private readonly String file;

		/// <summary>Connects by reading the realm's file; where there is none, throws</summary>
		public nRealmNode(nSessionAttributes attr) : base(null)
		{
			String dir = Environment.GetEnvironmentVariable("REALMS_DIR");
			file = Path.Combine(String.IsNullOrEmpty(dir) ? "." : dir, attr.rname.Host + "_" + attr.rname.Port);
			if (!File.Exists(file))
			{
				throw new Exception("Could not connect to " + attr.rname.OriginalString);
			}
			Name = lines("name").Select(words => String.Join(" ", words.Skip(1))).FirstOrDefault();
		}

		/// <summary>The words of each line of the realm's file that starts with the given word</summary>
		private IEnumerable<String[]> lines(String first)
		{
			return File.ReadAllLines(file)
				.Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
				.Where(words => words.Length > 1 && words[0] == first);
		}

		/// <summary>True when an acl line for the running user on this machine carries realm_admin or full</summary>
		public bool isAuthorised()
		{
			String user = Environment.UserName;
			String host = System.Net.Dns.GetHostName();
			return lines("acl").Any(words =>
			{
				String[] subject = words[1].Split('@');
				return subject.Length == 2
					&& (subject[0] == "*" || subject[0] == user)
					&& (subject[1] == "*" || subject[1] == host)
					&& (words.Contains("realm_admin") || words.Contains("full"));
			});
		}

		/// <summary>Appends the entry to the realm's ACL; throws where user@host already has an entry</summary>
		public void addRealmACLEntry(nRealmACLEntry entry)
		{
			if (lines("acl").Any(words => words[1] == entry.subject))
			{
				throw new Exception("Realm " + Name + " already has an ACL entry for " + entry.subject);
			}
			File.AppendAllText(file, entry.line() + "\n");
		}

		/// <summary>Connects each realm of this realm's namespace, with its own namespace, and places it</summary>
		public void waitForEntireNameSpace()
		{
			foreach (String[] words in lines("node"))
			{
				nRealmNode realm = new nRealmNode(new nSessionAttributes(words[1]));
				realm.waitForEntireNameSpace();
				nContainer parent = this;
				if (words.Length > 2)
				{
					foreach (String container in words[2].Split('/'))
					{
						nContainer found = parent.children.OfType<nContainer>().FirstOrDefault(c => !(c is nRealmNode) && c.Name == container);
						if (found == null)
						{
							found = new nContainer(container);
							parent.children.Add(found);
						}
						parent = found;
					}
				}
				parent.children.Add(realm);
			}
		}

		/// <summary>Nothing is held open between calls, so there is nothing to release</summary>
		public void close()
		{
		}
	}

	/// <summary>One realm ACL entry: user@host and the permission words turned on</summary>
	public class nRealmACLEntry
	{
		/// <summary>user@host</summary>
		public readonly String subject;
		/// <summary>The words turned on, in the order they were set</summary>
		private readonly List<String> words = new List<String>();

		/// <summary>Throws where name or host is empty or holds a space</summary>
		public nRealmACLEntry(String p_name, String p_host)
		{
			if (String.IsNullOrEmpty(p_name) || String.IsNullOrEmpty(p_host) || p_name.Contains(' ') || p_host.Contains(' '))
			{
				throw new nAdminIllegalArgumentException("Illegal ACL subject '" + p_name + "@" + p_host + "': name and host must be non-empty and hold no space");
			}
			subject = p_name + "@" + p_host;
		}

		/// <summary>The entry's line in a realm's file</summary>
		public String line()
		{
			return String.Join(" ", new[] { "acl", subject }.Concat(words));
		}

		/// <summary>Turns one word on or off</summary>
		private void set(String word, bool on)
		{
			words.Remove(word);
			if (on)
			{
				words.Add(word);
			}
		}

		public void setList(bool on)
		{
			set("list_acl", on);
		}

		public void setModify(bool on)
		{
			set("modify_acl", on);
		}

		public void setFullPrivileges(bool on)
		{
			set("full", on);
		}

		public void setAccessTheRealm(bool on)
		{
			set("access_realm", on);
		}

		public void setUseAdminAPI(bool on)
		{
			set("realm_admin", on);
		}

		public void setConfigureRealm(bool on)
		{
			set("realm_config", on);
		}

		public void setManageChannels(bool on)
		{
			set("manage_channels", on);
		}

		public void setManageJoins(bool on)
		{
			set("manage_joins", on);
		}

		public void setManageRealm(bool on)
		{
			set("manage_realm", on);
		}

		public void setOverrideConnectionCount(bool on)
		{
			set("override_connections", on);
		}
	}
}
