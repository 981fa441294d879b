// What a setup host (Windows Installer, InstallUtil) does for the custom actions and no more, since
// these machines have none: "Setup.exe /InstallPath=<folder>" installs, "Setup.exe /u" uninstalls with
// the state that the install saved beside this program.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ValreZo.WinForms.Installer.Example
{
	public class Setup
	{
		public static int Main(string[] args)
		{
			ValreZo.WinForms.Installer.Installer installer = new ValreZo.WinForms.Installer.Installer();
			// Mono's InstallContext keeps the leading slash in a parameter's name; .NET's takes it off.
			string[] parameters = new string[args.Length];
			for(int i = 0; i < args.Length; i++)
				parameters[i] = args[i].TrimStart('/', '-');
			installer.Context = new InstallContext(null, parameters);
			string stateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup.InstallState");
			BinaryFormatter formatter = new BinaryFormatter();

			if(installer.Context.IsParameterTrue("u"))
			{
				using(FileStream stream = File.OpenRead(stateFile))
				{
					installer.Uninstall((IDictionary)formatter.Deserialize(stream));
				}
				return 0;
			}

			Hashtable savedState = new Hashtable();
			try
			{
				installer.Install(savedState);
				installer.Commit(savedState);
			}
			catch(Exception ex)
			{
				installer.Rollback(savedState);
				Console.WriteLine(ex.Message);
				return 1;
			}
			using(FileStream stream = File.Create(stateFile))
			{
				formatter.Serialize(stream, savedState);
			}
			return 0;
		}
	}
}
