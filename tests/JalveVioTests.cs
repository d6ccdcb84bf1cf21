/*
 * Tests for DynamicsSet and for the JalveVio installer, each run against a fresh temporary folder.
 * A DYNAMICS.SET holds a module count, an ID and name line pair per module, the workstation, then
 * three dictionary names per module in the same order. Installer() fills Context.Parameters as the
 * host does, and the tests check the SET text, dictionary files and backups left behind.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Threading;
using Xunit;

namespace JalveVio.Tests
{
	public class JalveVioTests
	{
		// Two modules (IDs 0 and 123), the workstation, then their dictionaries.
		static readonly string[] TwoModules = { "2", "0", "Host", "123", "Add-On", "WS01",
			"A.DIC", "AF.DIC", "AR.DIC", "00123.DIC", "F123.DIC", "R123.DIC" };

		static string NewDir(string name)
		{
			// The random segment keeps each test apart, and the name ends the path, so "client
			// dir" puts a space in the folder.
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), name);
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Matches File.WriteAllLines output, each line ending in Environment.NewLine, e.g.
		/// Text("0", "WS01") is "0\nWS01\n" on Unix.
		/// </summary>
		static string Text(params string[] lines) { return string.Join(Environment.NewLine, lines) + Environment.NewLine; }

		// The installer as the host hands it over: Context.Parameters filled, folder with a trailing '/'.
		static JalveVio Installer(string dir, string moduleID)
		{
			var installer = new JalveVio { Context = new InstallContext() };
			installer.Context.Parameters["CA_TargetDir"] = dir + "/";
			installer.Context.Parameters["CA_ModuleID"] = moduleID;
			return installer;
		}

		static string SetWithDic(params string[] lines)
		{
			var dir = NewDir("client");
			File.WriteAllLines(Path.Combine(dir, "DYNAMICS.SET"), lines);
			// Only the add-on's main dictionary is created, so its deletion is what the uninstall
			// tests check.
			File.WriteAllText(Path.Combine(dir, "00123.DIC"), "dic");
			return dir;
		}

		[Fact]
		public void DynamicsSetReadsLayoutAndWritesItBack()
		{
			var path = Path.Combine(NewDir("set"), "DYNAMICS.SET");
			File.WriteAllLines(path, TwoModules);

			var set = new DynamicsSet(path);

			Assert.Equal("WS01", set.Workstation);
			Assert.Equal(new[] { 0, 123 }, new[] { set.ModuleList[0].ModuleID, set.ModuleList[1].ModuleID });
			var mod = set.ModuleList[1];
			Assert.Equal(new[] { "Add-On", "00123.DIC", "F123.DIC", "R123.DIC" },
				new[] { mod.ModuleName, mod.MainDictionary, mod.FormsDictionary, mod.ReportsDictionary });
			Assert.Equal("A.DIC", set.ModuleList[0].MainDictionary);
			Assert.Equal(Text(TwoModules), set.ToString());
		}

		[Fact]
		public void UninstallRemovesModuleAndItsFiles()
		{
			var dir = SetWithDic(TwoModules);

			Installer(dir, "123").Uninstall(null);

			// Removing 123 drops its ID and name pair and its three dictionaries, and the count
			// falls to 1.
			Assert.Equal(Text("1", "0", "Host", "WS01", "A.DIC", "AF.DIC", "AR.DIC"), File.ReadAllText(Path.Combine(dir, "DYNAMICS.SET")));
			Assert.False(File.Exists(Path.Combine(dir, "00123.DIC")));
			Assert.False(File.Exists(Path.Combine(dir, "DYN00123.SET")));
		}

		[Fact]
		public void UninstallOfUnknownIdLeavesSetAndBackup()
		{
			var dir = SetWithDic(TwoModules);

			Installer(dir, "77").Uninstall(null);

			Assert.Equal(Text(TwoModules), File.ReadAllText(Path.Combine(dir, "DYNAMICS.SET")));
			// The backup name pads the ID to five digits, so 77 gives DYN00077.SET, holding the
			// unchanged SET.
			Assert.Equal(Text(TwoModules), File.ReadAllText(Path.Combine(dir, "DYN00077.SET")));
			Assert.True(File.Exists(Path.Combine(dir, "00123.DIC")));
		}

		[Fact]
		public void UninstallOfOnlyModuleKeepsCountAndWorkstation()
		{
			var dir = SetWithDic("1", "123", "Add-On", "WS01", "00123.DIC", "F123.DIC", "R123.DIC");

			Installer(dir, "123").Uninstall(null);

			// The count and workstation lines are kept even when no module remains.
			Assert.Equal(Text("0", "WS01"), File.ReadAllText(Path.Combine(dir, "DYNAMICS.SET")));
			Assert.False(File.Exists(Path.Combine(dir, "00123.DIC")));
		}

		[Fact]
		public void CommitStartsHostInTargetDir()
		{
			var dir = NewDir("client dir");
			File.Copy("DYNAMICS.EXE", Path.Combine(dir, "DYNAMICS.EXE"));
			var installer = Installer(dir, null);
			var state = new Hashtable();

			installer.Install(state);
			installer.Commit(state);

			// The host is started, not awaited.
			var log = Path.Combine(dir, "DYNAMICS.LOG");
			// Polls up to 100 times at 100 ms, about ten seconds, until the log exists and is
			// non-empty.
			for (var i = 0; i < 100 && !(File.Exists(log) && new FileInfo(log).Length > 0); i++) Thread.Sleep(100);
			Assert.Equal(string.Format("{0} {0}/DYNAMICS.SET /CNKONLY\n", dir), File.ReadAllText(log));
		}
	}
}
