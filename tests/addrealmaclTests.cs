/*
 * Runs naddrealmacl as its own dotnet process against realm files in a fresh temporary folder that
 * REALMS_DIR names, and judges each run by its exit code, its printed output and the realm files
 * it leaves. realm() writes a server's file before a run and read() checks it afterwards. xUnit
 * makes a new instance for each test, so every test gets its own folder, and Dispose deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace com.lanritro.nirvana.nAdminAPI.apps.tests
{
	/// <summary>Runs naddrealmacl as a user runs it, on realm files in a temporary folder</summary>
	public class addrealmaclTests : IDisposable
	{
		/// <summary>The folder that REALMS_DIR names</summary>
		private readonly String dir = Directory.CreateTempSubdirectory().FullName;

		public void Dispose()
		{
			// The recursive delete also removes every realm file the test wrote.
			Directory.Delete(dir, true);
		}

		/// <summary>Writes the realm file for nsp://localhost:port</summary>
		private void realm(int port, params String[] lines)
		{
			File.WriteAllLines(Path.Combine(dir, "localhost_" + port), lines);
		}

		/// <summary>Reads the realm file for nsp://localhost:port</summary>
		private String[] read(int port)
		{
			return File.ReadAllLines(Path.Combine(dir, "localhost_" + port));
		}

		/// <summary>Runs the program, and returns its exit code and what it printed</summary>
		private (int, String) run(params String[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			// The program's dll is expected in the same output folder as the test assembly.
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "naddrealmacl.dll"));
			foreach (String arg in args)
			{
				info.ArgumentList.Add(arg);
			}
			// The setting goes only to the child process, so the test runner's own environment
			// stays unchanged.
			info.Environment["REALMS_DIR"] = dir;
			using (Process process = Process.Start(info))
			{
				// Output is read to the end before waiting, so a full pipe can't stall the child.
				String output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return (process.ExitCode, output);
			}
		}

		[Fact]
		public void addsOneEntryWithTheNamedPermissions()
		{
			realm(9000, "name root", "acl *@* realm_admin");
			(int code, String output) = run("nsp://localhost:9000", "bob", "hostA", "list_acl", "manage_joins", "manage_realm");
			Assert.Equal(0, code);
			Assert.Equal(new[] { "name root", "acl *@* realm_admin", "acl bob@hostA list_acl manage_joins manage_realm" }, read(9000));
			Assert.Contains("Added ACL for root", output);
			Assert.Contains("List ACL               : True", output);
			Assert.Contains("Set ACL                : False", output);
			Assert.Contains("Manage joins           : True", output);
			Assert.Contains("Manage realm           : True", output);
		}

		[Fact]
		public void errorPathsAddNothing()
		{
			// The third line grants realm_admin to the running user's name with an x appended, so
			// no line authorises the current user.
			String[] unauthorised = { "name root", "acl *@* list_acl", "acl " + Environment.UserName + "x@* realm_admin" };
			realm(9000, unauthorised);
			Assert.Contains("User not authorised on this node nsp://localhost:9000", run("nsp://localhost:9000", "bob", "hostA", "full").Item2);
			Assert.Equal(unauthorised, read(9000));

			realm(9001, "name root", "acl *@* full");
			// An empty user name is refused by nRealmACLEntry before anything is written.
			Assert.Contains("Illegal ACL subject '@hostA'", run("nsp://localhost:9001", "", "hostA", "full").Item2);
			Assert.Equal(new[] { "name root", "acl *@* full" }, read(9001));

			// This first run adds bob@hostA, so the next run, with different words, hits a
			// duplicate subject.
			run("nsp://localhost:9001", "bob", "hostA", "list_acl");
			Assert.Contains("Realm root already has an ACL entry for bob@hostA", run("nsp://localhost:9001", "bob", "hostA", "full").Item2);
			Assert.Equal(new[] { "name root", "acl *@* full", "acl bob@hostA list_acl" }, read(9001));

			// No file exists for port 9009, so connecting fails.
			Assert.Contains("Could not connect to nsp://localhost:9009", run("nsp://localhost:9009", "bob", "hostA", "full").Item2);
		}

		[Fact]
		public void recursiveAddReachesEveryRealmOfTheNamespace()
		{
			// Root holds A and C at the top and B inside eu/west. C already has bob, so only C
			// keeps its old line.
			realm(9000, "name root", "acl *@* realm_admin", "node nsp://localhost:9001", "node nsp://localhost:9003", "node nsp://localhost:9002 eu/west");
			realm(9001, "name A", "node nsp://localhost:9011");
			realm(9011, "name A1");
			realm(9003, "name C", "acl bob@hostA full");
			realm(9002, "name B", "node nsp://localhost:9012");
			realm(9012, "name B1");
			String output = run("nsp://localhost:9000", "bob", "hostA", "list_acl", "-r").Item2;
			foreach (int port in new[] { 9000, 9001, 9011, 9002, 9012 })
			{
				Assert.Equal("acl bob@hostA list_acl", read(port).Last());
			}
			Assert.Equal(new[] { "name C", "acl bob@hostA full" }, read(9003));
			int refusal = output.IndexOf("Realm C already has an ACL entry for bob@hostA");
			// The lower bound 0 also proves the refusal was printed, and C's refusal comes before
			// B is added.
			Assert.InRange(refusal, 0, output.IndexOf("Added ACL for B"));
			Assert.DoesNotContain("Added ACL for C", output);
		}

		[Fact]
		public void usageNamesEveryWord()
		{
			(int code, String output) = run("nsp://localhost:9000", "bob");
			// Two arguments are too few, so the program prints usage and exits with 1.
			Assert.Equal(1, code);
			String[] lines = output.Split('\n');
			String usage = lines.First(line => line.StartsWith("naddrealmacl "));
			foreach (String word in new[] { "-r", "list_acl", "modify_acl", "full", "access_realm", "realm_admin", "realm_config", "manage_channels", "manage_joins", "manage_realm", "override_connections" })
			{
				Assert.Contains("[" + word + "]", usage);
				// Each word also needs its own description line.
				Assert.Contains(lines, line => line.StartsWith("[" + word + "] - Specifies"));
			}
		}
	}
}
