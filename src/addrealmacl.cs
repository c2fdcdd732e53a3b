using System;
using System.Collections;
using com.lanritro.nirvana.client;
using com.lanritro.nirvana.nAdminAPI;
namespace com.lanritro.nirvana.nAdminAPI.apps
{
	
	/// <summary>
	/// Adds one realm ACL entry for user@host, built from the permission words on the command line,
	/// to a server and, with -r, to every realm node in its namespace.
	/// </summary>
	public class addrealmacl
	{
		/// <summary> The name of the server</summary>
		private String realm;
		/// <summary> The name parameter for the new ACL entry</summary>
		private String name;
		/// <summary> The host parameter for the new ACL entry</summary>
		private String host;
		/// <summary> Specifies whether recursive traversal of the namespace should be done</summary>
		private bool recursive = false;
		
		/// <summary>The list acl permission</summary>
		private bool canListAcl = false;
		/// <summary>The modify acl permission</summary>
		private bool canModifyAcl = false;
		/// <summary>The full permissions</summary>
		private bool fullPrivileges = false;
		
		/// <summary>The realm access permission</summary>
		private bool canAccessRealm = false;
		/// <summary>The realm admin permission</summary>
		private bool isRealmAdmin = false;
		/// <summary>The realm configuration permission</summary>
		private bool canChangeConfig= false;
		/// <summary>The manage channels permission</summary>
		private bool canManageChannels= false;
		/// <summary>The manage joins permission</summary>
		private bool canManageJoins = false;
		/// <summary>The manage realm permission</summary>
		private bool canManageRealm = false;
		/// <summary>The override connections permission</summary>
		private bool canOverrideConnections = false;
		/// <summary>The realm session attributes</summary>
		private nSessionAttributes attr = null;
		/// <summary>The realm node</summary>
		private nRealmNode node;
		
		/// <summary>Invokes related methods based on the passed options</summary>
		/// <param name="args">Options configured as command line arguments
		/// </param>
		public addrealmacl(String[] args)
		{
			try
			{
				//Parse the command line arguments
				getOptions(args);
				
				//Display connection parameters
				System.Console.WriteLine("Connecting to " + realm);
				
				//Create session attributes
				
				attr = new nSessionAttributes(realm);
				
				//Initialize admin API
				
				node = new nRealmNode(attr);
				
				//Check whether the user is authorised
				if (!node.isAuthorised())
				{
					//End the program if authentication fails
					System.Console.WriteLine("User not authorised on this node " + realm);
					return ;
				}
				//Handle recursion on namespace
				if (recursive == true)
				{
					System.Console.Write("waiting for namepsace construction..... ");
					// This waits for the whole namespace to load before any entry is added, so
					// that the later traversal's getNodes sees every realm and not only those
					// known so far.
					node.waitForEntireNameSpace();
					System.Console.WriteLine("finished");
				}
				
				//Create an acl entry
				System.Console.WriteLine("Creating new entry for " + name + "@" + host);
				// Each node gets an entry built from the same name, host and flags, so every
				// server receives identical permissions.
				nRealmACLEntry entry = createNewACLEntry(name, host);
				
				//Add new entry to the ACL
				node.addRealmACLEntry(entry);
				System.Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
				System.Console.WriteLine("Added ACL for " + node.Name);
				System.Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
				//Dump ACL information
				dump();
				//Traverse the namespace if recursion was requested
				if (recursive == true)
				{
					traverse(node);
				}
			}
			catch (System.Exception e)
			{
				// Any failure while connecting, adding or traversing ends up here, and only the
				// message is printed.
				System.Console.WriteLine(e.Message);
			}
			finally
			{
				//Close the namespace node, also when the user is not authorised or a step failed
				if (node != null)
				{
					node.close();
				}
			}
		}
		
		/// <summary>Recursive method which traverses the namespace tree and calls itself while a realm node is found</summary>
		/// <param name="p_node">The namespace node which is being traversed</param>
		/// <returns> The nRealmNode structure</returns>
		public virtual nRealmNode traverse(nRealmNode p_node)
		{
			// Realm nodes are handled here, and containers are passed to searchNode, which walks
			// nested containers depth-first.
			IEnumerator nodes = p_node.getNodes();
			
			while (nodes.MoveNext())
			{
				Object o = nodes.Current;
				
				
				if (o is nRealmNode)
				{
					nRealmNode rn = (nRealmNode) o;
					// A failure on one realm is printed and does not stop the walk over the
					// remaining nodes.
					try
					{
						// A fresh entry is built for each realm, so no entry object is shared
						// between nodes.
						nRealmACLEntry entry = createNewACLEntry(name, host);
						rn.addRealmACLEntry(entry);
						System.Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
						System.Console.WriteLine("Added ACL for " + rn.Name);
						System.Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
						// This prints the flags parsed from the arguments, not permissions read back
						// from the server.
						dump();
					}
					catch (System.Exception e)
					{
						System.Console.WriteLine(e.Message);
					}
					traverse(rn);
				}
				else if (o is nContainer)
				{
					// Containers are not realms themselves, so only the realm nodes inside them
					// receive the entry.
					searchNode(((nContainer) o).getNodes());
				}
			}
			return null;
		}
		
		/// <summary> Recursive method which traverses the namespace tree and calls itself while a node is found</summary>
		/// <param name="p_nodes">The enumeration contains one node which is being searched </param>
		private void  searchNode(IEnumerator p_nodes)
		{
			// An exception here ends the search of this container and its nested ones, but the
			// caller's loop carries on.
			try
			{
				while (p_nodes.MoveNext())
				{
					Object o = p_nodes.Current;
					if (o is nRealmNode)
					{
						nRealmNode rn = (nRealmNode) o;
						// A rejected add is reported, and the search still moves on to the sibling
						// nodes.
						try
						{
							nRealmACLEntry entry = createNewACLEntry(name, host);
							rn.addRealmACLEntry(entry);
							System.Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
							System.Console.WriteLine("Added ACL for " + rn.Name);
							System.Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
							dump();
						}
						catch (System.Exception e)
						{
							System.Console.WriteLine(e.Message);
						}
						traverse(rn);
					}
					else if (o is nContainer)
					{
						// Containers can nest, so recursion continues until only realm nodes or
						// empty containers remain; a realm node's own namespace is walked by traverse.
						searchNode(((nContainer) o).getNodes());
					}
				}
			}
			catch (System.Exception e)
			{
				System.Console.WriteLine(e.Message);
			}
		}
		
		/// <summary> Creates and populates an nRealmACLEntry instance with name, host and privileges</summary>
		/// <param name="p_name">the user name</param>
		/// <param name="p_host"> the host name</param>
		/// <returns> the created ACL entry</returns>
		public virtual nRealmACLEntry createNewACLEntry(String p_name, String p_host)
		{
			// An nAdminIllegalArgumentException is passed on like any other exception, and the
			// caller prints it, so no null or half-set entry is ever added.
			nRealmACLEntry entry = new nRealmACLEntry(p_name, p_host);
			// Permissions are applied after construction, so the entry carries the flags as
			// they stand when it is created.
			setPermissions(entry);
			return entry;
		}
		
		///<summary> Sets the user and host name values </summary>
		///<param name="p_name">the user name</param>
		///<param name="p_host"> the host name</param>
		public virtual void setSubject(String p_name, String p_host)
		{
			name = p_name;
			host = p_host;
		}
		
		///<summary> Sets the boolean values of permissions for the passed ACL Entry</summary>
		///<param name="aclEntry">the ACL Entry which the permissions are being set to</param>
		public virtual void setPermissions(nRealmACLEntry aclEntry)
		{
			// Set the ACL perms
			aclEntry.setList(canListAcl);
			aclEntry.setModify(canModifyAcl);
			// Each permission is set separately, so "full" does not switch the other flags on,
			// either here or in dump.
			aclEntry.setFullPrivileges(fullPrivileges);
			
			// Set the realm perms
			aclEntry.setAccessTheRealm(canAccessRealm);
			aclEntry.setUseAdminAPI(isRealmAdmin);
			aclEntry.setConfigureRealm(canChangeConfig);
			aclEntry.setManageChannels(canManageChannels);
			aclEntry.setManageJoins(canManageJoins);
			aclEntry.setManageRealm(canManageRealm);
			aclEntry.setOverrideConnectionCount(canOverrideConnections);
		}
		
		///<summary> Dumps the boolean values of the permission flags</summary>
		public virtual void  dump()
		{
			System.Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
			System.Console.WriteLine("List ACL               : " + canListAcl);
			System.Console.WriteLine("Set ACL                : " + canModifyAcl);
			System.Console.WriteLine("Full Privileges        : " + fullPrivileges);
			System.Console.WriteLine("Access realm           : " + canAccessRealm);
			System.Console.WriteLine("Use admin api          : " + isRealmAdmin);
			System.Console.WriteLine("Confgure realm         : " + canChangeConfig);
			System.Console.WriteLine("Manage channel         : " + canManageChannels);
			System.Console.WriteLine("Manage joins           : " + canManageJoins);
			System.Console.WriteLine("Manage realm           : " + canManageRealm);
			System.Console.WriteLine("Override connections   : " + canOverrideConnections);
			System.Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
		}
		
		/// <summary> Gets the flags for the passed permissions.</summary>
		/// <param name="args"> permissions as command line arguments.</param>
		public virtual void  getOptions(String[] args)
		{
			// Check to see if too few arguments were passed in
			if (args == null || args.Length < 3)
			{
				// Display Usage Info
				Usage();
				// The process exits at once, so the indexing of args[0] to args[2] below never
				// runs on a short array.
				Environment.Exit(1);
			}
			
			// Get the realm Name
			realm = args[0];
			// Arguments from the command line are never null, so this check only matters when args
			// is built by other code.
			if (realm == null)
			{
				// Display Usage Info
				Usage();
				Environment.Exit(1);
			}

			// Get the Name param for the ACL
			name = args[1];
			if (name == null)
			{
				// Display Usage Info
				Usage();
				Environment.Exit(1);
			}

			// Get the host param for the ACL
			host = args[2];
			if (host == null)
			{
				// Display Usage Info
				Usage();
				Environment.Exit(1);
			}
			
			// Start at the fourth command line argument
			for (int i = 3; i < args.Length; i++)
			{
				// A null element would throw here, and the constructor's catch would report it.
				if (args[i].Equals("list_acl"))
				{
					canListAcl = true;
				}
				else if (args[i].Equals("modify_acl"))
				{
					canModifyAcl = true;
				}
				else if (args[i].Equals("full"))
				{
					fullPrivileges = true;
				}
				else if (args[i].Equals("access_realm"))
				{
					canAccessRealm = true;
				}
				else if (args[i].Equals("realm_admin"))
				{
					isRealmAdmin = true;
				}
				else if (args[i].Equals("realm_config"))
				{
					canChangeConfig = true;
				}
				else if (args[i].Equals("manage_channels"))
				{
					canManageChannels = true;
				}
				else if (args[i].Equals("manage_joins"))
				{
					canManageJoins = true;
				}
				else if (args[i].Equals("manage_realm"))
				{
					canManageRealm = true;
				}
				else if (args[i].Equals("override_connections"))
				{
					canOverrideConnections = true;
				}
				// Recursive
				else if (args[i].Equals("-r"))
				{
					// -r is matched like the permission words, so it may appear anywhere after the
					// third argument.
					recursive = true;
				}
			}
		}
		
		/// <summary> The main method of the addrealmacl class</summary>
		/// <param name="args">command line parameters</param>
		private static void  Main(System.String[] args)
		{
			new addrealmacl(args);
			// The exit code is 0 even when the constructor caught and printed an error, or the
			// user was not authorised.
			System.Environment.Exit(0);
		}
		
		/// <summary> Shows information about the usage</summary>
		private static void  Usage()
		{
			System.Console.WriteLine("Usage ...\n");
			// The words listed here must match the strings compared in getOptions exactly.
			System.Console.WriteLine("naddrealmacl <rname> <user> <host> [-r] [list_acl] [modify_acl] [full] [access_realm] [realm_admin] [realm_config] [manage_channels] [manage_joins] [manage_realm] [override_connections]\n");
			System.Console.WriteLine("<Required Arguments> \n");
			System.Console.WriteLine("<rname> - the rname of the server to connect to");
			System.Console.WriteLine("<user> - User name parameter for the new ACL entry");
			System.Console.WriteLine("<host> - Host name parameter for the new ACL entry");
			System.Console.WriteLine("\n[Optional Arguments] \n");
			System.Console.WriteLine("[-r] - Specifies whether recursive traversal of the namespace should be done");
			System.Console.WriteLine("[list_acl] - Specifies that the list acl permission should be added");
			System.Console.WriteLine("[modify_acl] - Specifies that the modify acl permission should be added");
			System.Console.WriteLine("[full] - Specifies that the full permission should be added");
			System.Console.WriteLine("[access_realm] - Specifies that the realm access permission should be added");
			System.Console.WriteLine("[realm_admin] - Specifies that the realm admin permission should be added");
			System.Console.WriteLine("[realm_config] - Specifies that the realm configuration permission should be added");
			System.Console.WriteLine("[manage_channels] - Specifies that the manage channels permission should be added");
			System.Console.WriteLine("[manage_joins] - Specifies that the manage joins permission should be added");
			System.Console.WriteLine("[manage_realm] - Specifies that the manage realm permission should be added");
			System.Console.WriteLine("[override_connections] - Specifies that the override connections permission should be added");
		}
	}
}
