using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace JalveVio
{
	[RunInstaller(true)]
	public class JalveVio : Installer
	{
		private System.ComponentModel.IContainer components;

		public JalveVio() { InitializeComponent(); }

		public override void Commit(System.Collections.IDictionary savedState)
		{
			base.Commit(savedState);
			try
			{
				string dynLoc = Context.Parameters["CA_TargetDir"];
				if (string.IsNullOrEmpty(dynLoc)) return; // Nothing to do

				// Trailing slashes are removed so that Path.Combine and the working directory see
				// the same folder form.
				dynLoc = dynLoc.TrimEnd(new char[] { '\\', '/' });
				RunDynamics(dynLoc);
			}
			catch (Exception ex)
			{
				// Any failure is only shown to the user and not rethrown, so the commit step
				// itself does not fail.
				MessageBox.Show(string.Format("Caught Exception:{0}{1}", Environment.NewLine, ex));
			}
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
			string dynLoc = Context.Parameters["CA_TargetDir"];
			if (string.IsNullOrEmpty(dynLoc)) return; // Nothing to do

			dynLoc = dynLoc.TrimEnd(new char[] { '\\', '/' });
			int moduleID = 0;
			if (!int.TryParse(Context.Parameters["CA_ModuleID"], out moduleID))
			{
				MessageBox.Show(string.Format("ModuleID was not a valid integer({0})", Context.Parameters["CA_ModuleID"]));
				return; // Nothing more we can do.
			}

			// Pads the ID to five digits, so module 123 gives "00123", the backup "DYN00123.SET"
			// and the dictionary "00123.DIC".
			string fmtModID = moduleID.ToString().PadLeft(5, '0');
			string dynamicsSetPath = Path.Combine(dynLoc, "DYNAMICS.SET");
			string setArchivePath = Path.Combine(dynLoc, string.Format("DYN{0}.SET", fmtModID));

			var dynSet = new DynamicsSet(dynamicsSetPath);

			//Backup the original file
			File.Copy(dynamicsSetPath, setArchivePath, true);
			// The backup is taken before any edit, so an unknown ID leaves both the original and
			// the backup file in place.
			var modRemove = dynSet.ModuleList.FirstOrDefault(fd => fd.ModuleID == moduleID);
			if (modRemove == null) return; // Not good but no more to do.
			dynSet.ModuleList.Remove(modRemove);
			
			File.WriteAllText(dynamicsSetPath, dynSet.ToString());

			// Check if things were successful
			if (File.Exists(setArchivePath) && File.Exists(dynamicsSetPath))
			{
				File.Delete(setArchivePath); // Get rid of our archive
				var dicFile = Path.Combine(dynLoc, string.Format("{0}.DIC", fmtModID));
				if (File.Exists(dicFile)) File.Delete(dicFile);
			}
		}
		public void RunDynamics(string aDynLoc)
		{
			// Get our Dynamics.Set File
			string pthDynamicsExe = Path.Combine(aDynLoc, "DYNAMICS.EXE");
			string pthDynamicsSet = "\"" + Path.Combine(aDynLoc, "DYNAMICS.SET") + "\"";
			Thread.Sleep(2000); // Give dynamics a chance to wrap up

			// The set path is quoted, so install folders with spaces still reach the host as a single
			// argument; FileName is one path and needs no quotes.
			var psi = new ProcessStartInfo { WorkingDirectory = aDynLoc, Arguments = string.Format("{0} /CNKONLY", pthDynamicsSet), FileName = pthDynamicsExe };
			string message = string.Format("About to run:{0}{1} {2}{0}In Directory: {3}", Environment.NewLine
										   , psi.FileName, psi.Arguments, psi.WorkingDirectory);
			Trace.WriteLine(string.Format("{0}:\t{1}", DateTime.Now, message));

			// The host is only started, not awaited, so the trace line that follows logs the
			// launch and not the end of unpacking.
			var proc = Process.Start(psi);
			Trace.WriteLine(string.Format("{0}:\tBack from Unchunking Add-On", DateTime.Now));
			proc?.Dispose(); // Releases the handle only; the host keeps running.
		}

		/// <summary> Clean up any resources being used. </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent() { components = new System.ComponentModel.Container(); }

		#endregion Component Designer generated code
	}

	public class DynamicsSet
	{
		public string FileName { get; set; }

		public string Workstation { get; set; }

		public IList<DynamicsSetModule> ModuleList { get; private set; }

		public DynamicsSet(string aFileName)
		{
			FileName = aFileName;
			ModuleList = new List<DynamicsSetModule>();
			if (File.Exists(FileName)) InternalParse();
		}

		/// <summary>
		/// Layout: line 0 holds the module count N, then N pairs of ID and name lines, then the
		/// workstation line, then N triples of main, forms and reports dictionary paths. With N = 2
		/// the workstation is line 5 and dictionaries start at line 6.
		/// </summary>
		private void InternalParse()
		{
			string[] fileLines = File.ReadAllLines(FileName);
			// Number of modules
			int modCount = int.Parse(fileLines[0]);
			// Workstation
			Workstation = fileLines[modCount * 2 + 1]?.Trim();
			int dictStart = modCount * 2 + 2;
			for (int i = 0; i < modCount; i++)
			{
				int index = i * 2 + 1;
				ModuleList.Add(new DynamicsSetModule {
					ModuleID = int.Parse(fileLines[index])
					,ModuleName = fileLines[index + 1]?.Trim()
					,MainDictionary = fileLines[dictStart + i * 3]?.Trim()
					,FormsDictionary = fileLines[dictStart + i * 3 + 1]?.Trim()
					,ReportsDictionary = fileLines[dictStart + i * 3 + 2]?.Trim()
				});
			}
		}

		/// <summary>
		/// Writes the same layout InternalParse reads, so a parsed file round-trips. An empty
		/// module list still keeps the count (0) and the workstation line.
		/// </summary>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();

			sb.AppendLine($"{ModuleList.Count}");
			foreach (var mod in ModuleList)
			{
				sb.AppendLine(mod.toModuleString());
			}
			sb.AppendLine(Workstation);
			foreach (var mod in ModuleList)
			{
				sb.AppendLine(mod.toDictionaryString());
			}
			return sb.ToString();
		}
	}

	public class DynamicsSetModule
	{
		public int ModuleID { get; set; }

		public string ModuleName { get; set; }

		public string MainDictionary { get; set; }

		public string FormsDictionary { get; set; }

		public string ReportsDictionary { get; set; }

		public string toModuleString() { return $"{ModuleID}{Environment.NewLine}{ModuleName}"; }
		public string toDictionaryString() { return $"{MainDictionary}{Environment.NewLine}{FormsDictionary}{Environment.NewLine}{ReportsDictionary}"; }
	}

}
