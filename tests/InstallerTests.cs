/*
 * Runs the Installer custom action in a fresh temporary folder and counts the message boxes it
 * shows. A timer closes every open form while the call runs. Each test gets its installer from
 * Installer(), which sets InstallPath to that folder. It then checks the count, the exception and
 * the saved state.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ValreZo.WinForms.Installer.Tests
{
	public class InstallerTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own empty folder.
		/// </summary>
		private string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		// Runs the call, closing each message box that it shows; gives how many there were.
		private static int MessageBoxes(ThreadStart call)
		{
			ArrayList seen = new ArrayList();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			// A Windows Forms timer ticks only while this thread pumps messages, as a modal box
			// does, so a box is closed while the call waits on it; seen counts each form once
			// across ticks.
			timer.Tick += delegate
			{
				// Copied first, since closing a form removes it from Application.OpenForms during
				// the loop.
				foreach(Form box in new ArrayList(Application.OpenForms))
				{
					if(!seen.Contains(box))
						seen.Add(box);
					box.Close();
				}
			};
			timer.Start();
			try
			{
				call();
			}
			finally
			{
				timer.Dispose();
			}
			return seen.Count;
		}

		private ValreZo.WinForms.Installer.Installer Installer()
		{
			ValreZo.WinForms.Installer.Installer installer = new ValreZo.WinForms.Installer.Installer();
			installer.Context = new InstallContext(null, new string[] { "InstallPath=" + this.folder });
			return installer;
		}

		[Fact]
		public void InstallWhileVisualStudioRunsPromptsThreeTimesThenCancels()
		{
			string devenv = Path.Combine(this.folder, "devenv");
			// A copy of /bin/sleep named devenv gives a running process of that name for 60
			// seconds; the finally block kills it whatever the outcome.
			File.Copy("/bin/sleep", devenv);
			Process running = Process.Start(devenv, "60");
			Hashtable savedState = new Hashtable();
			Exception error = null;
			try
			{
				// Three boxes are shown and closed before Install gives up with the exception
				// checked below.
				Assert.Equal(3, MessageBoxes(delegate { error = Record.Exception(delegate { Installer().Install(savedState); }); }));
			}
			finally
			{
				running.Kill();
			}

			Assert.StartsWith("Installation cancelled.", error.Message);
			Assert.Empty(savedState);
		}

		[Fact]
		public void InstallWithoutTheControlAssemblyShowsTheFailureAndSavesNoPath()
		{
			Hashtable savedState = new Hashtable();

			Assert.Equal(1, MessageBoxes(delegate { Installer().Install(savedState); }));
			Assert.False(savedState.Contains("InstallPath"));
		}

		[Fact]
		public void UninstallOfAMissingAssemblyShowsTheFailureAndAsksNoFeedback()
		{
			Hashtable savedState = new Hashtable();
			savedState["InstallPath"] = Path.Combine(this.folder, "ValreZo.WinForms.ExtendedTreeView.dll");

			Assert.Equal(1, MessageBoxes(delegate { Installer().Uninstall(savedState); }));
		}
	}
}
