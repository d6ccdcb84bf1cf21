// Does the installer host's part (InstallUtil or the Windows Installer, not to be had here) and no more:
// fills the JalveVio installer's Context from "/name=value" arguments, then with "/u" calls Uninstall,
// otherwise Install and Commit. Mono's InstallContext(string, string[]) would keep the '/' and
// lower-case the values, so the parameters are filled here.
using System.Collections;
using System.Configuration.Install;

namespace InstallHost
{
	static class Program
	{
		static void Main(string[] args)
		{
			var installer = new JalveVio.JalveVio { Context = new InstallContext() };
			var uninstall = false;
			foreach (var arg in args)
			{
				if (arg == "/u")
				{
					uninstall = true;
					continue;
				}
				var pair = arg.TrimStart('/').Split(new[] { '=' }, 2);
				installer.Context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : "";
			}

			if (uninstall)
			{
				installer.Uninstall(null);
				return;
			}
			var state = new Hashtable();
			installer.Install(state);
			installer.Commit(state);
		}
	}
}
