/*
 * Runs at setup time to put the ExtendedTreeView assembly into a Visual Studio 2005 toolbox tab on
 * install and remove it on uninstall. Install first requires that no devenv process is running,
 * then checks that the file exists. It passes a tab entry and an assembly entry to DevEnvironment
 * and stores the assembly path in savedState. Uninstall reads that path back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ValreZo.WinForms.Installer
{
	[RunInstaller(true)]
	[DesignTimeVisible(false)]
	[ToolboxItem(false)]
	public class Installer : System.Configuration.Install.Installer
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Used both as the tab to create or delete and as the target tab of the assembly entry.
		/// </summary>
		private string tabName = @"ValreZo WinForms";

		public Installer()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		public override void Install(System.Collections.IDictionary savedState)
		{
			// Prompts whether exit all opened instances of DTE or not.
			if(!Debugger.IsAttached)
			{
				// Prompts at most three times; the loop ends as soon as no devenv process is
				// found.
				int tries = 0;
				bool ret;
				do
				{
					Process[] procs = Process.GetProcessesByName("devenv");
					ret = true;

					if(procs.Length == 0)
						break;
				
					MessageBox.Show("The Setup cannot continue while Visual Studio is open.\nYou must close all instances of Visual Studio.", @"Installer",
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					ret = false;
					tries++;
					
				}while(!ret && tries < 3);
				// The instances may have been closed before the last prompt was answered.
				if(!ret && Process.GetProcessesByName("devenv").Length > 0)
				{
					// Thrown outside the try below, so it leaves Install and stops the setup
					// instead of only showing a message.
					throw new Exception(@"Installation cancelled. You must close all instances of Visual Studio and start setup again.");
				}
			}
			
			if(savedState != null)
			{
				try
				{
					base.Install(savedState);
					
					// A missing InstallPath parameter makes Path.Combine throw, which the catch
					// below reports.
					string dllPath = this.Context.Parameters["InstallPath"];
					dllPath = Path.Combine(dllPath, @"ValreZo.WinForms.ExtendedTreeView.dll");
					if(!File.Exists(dllPath))
					{
						throw new Exception(@"File '"+dllPath+"' does not exists.");
					}

					VSControl[] ctrls = new VSControl[2];
					// The tab entry comes first so the tab exists when the assembly entry looks it
					// up.
					ctrls[0] = new VSControl(this.tabName);
					ctrls[1] = new VSControl(dllPath,this.tabName);
					
					DevEnvironment.RegisterControls(DTEVersion.VS2005, ctrls);
					// Reached only if registration did not throw; Uninstall reads this key back.
					savedState.Add("InstallPath", dllPath);
				}
				catch (Exception ex)
				{
					// Errors after the process check are shown and swallowed, so Install itself
					// returns normally.
					System.Windows.Forms.MessageBox.Show("Exception: " + ex.Message);
				}
			}
		}

		public override void Uninstall(System.Collections.IDictionary savedState)
		{
			try
			{
				if(savedState != null)
				{
					base.Uninstall(savedState);

					string dllPath = (string)savedState["InstallPath"];

					if(!File.Exists(dllPath))
					{
						throw new Exception(@"File '"+dllPath+"' does not exists.");
					}
					
					VSControl[] ctrls = new VSControl[2];
					// Assembly entry first, so its items are gone before the tab entry decides
					// whether to delete the tab.
					ctrls[0] = new VSControl(dllPath, this.tabName);
					ctrls[1] = new VSControl(this.tabName);
					
					DevEnvironment.UnregisterControls(DTEVersion.VS2005, ctrls);

					string upgrade = this.Context.Parameters["Upgrade"];

					// The feedback prompt appears only when the Upgrade parameter is missing or
					// blank.
					if(upgrade == null || upgrade.Trim().Length == 0)
					{
						string productName = "ValreZo Extended TreeView";
						if( System.Windows.Forms.MessageBox.Show(@"Thank you for using '" + productName + @"'!" + Environment.NewLine + Environment.NewLine +
							@"We would like to let you know that your opinion is valued a lot. Therefore we" + Environment.NewLine +
							@"ask you to provide us with some details about why was '" + productName + @"' unable to" + Environment.NewLine +
							@"meet your expectations. Would you agree to proceed to our web site and fill out" + Environment.NewLine +
							@"an anonymous form, which will take no more than a couple of minutes?'", @"Uninstall successful",
							MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							Process.Start(@"http://www.vendor.example/Products/Extended-TreeView/Uninstall.aspx");
						}
					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Exception: " + ex.Message);
			}
		}

		public override void Commit(System.Collections.IDictionary savedState)
		{
			base.Commit(savedState);
		}

		public override void Rollback(System.Collections.IDictionary savedState)
		{
			base.Rollback(savedState);
		}
	}
}
