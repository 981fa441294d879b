using EnvDTE;
using EnvDTE80;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Thread = System.Threading.Thread;

namespace ValreZo.WinForms.Installer
{
	//
	// .NET 2005 installation
	//
	internal class Installer2005 : IOleMessageFilter
	{
		private EnvDTE.DTE dte;
		private VSControl[] controls;
		private Exception error;
		
		public static void Install(EnvDTE.DTE dte, bool alreadyCreatedDTE, VSControl[] controls)
		{
			Installer2005 inst = new Installer2005();
			inst.dte = dte;
			inst.controls = controls;
			
			Thread t = new Thread(new ThreadStart(inst.InstallInternal));
			// The COM message filter and EnvDTE automation calls need a single-threaded apartment,
			// so the work runs on a new STA thread and Install blocks until it ends.
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			t.Join();
			// The instance is quit only when this setup launched it; an instance the user already
			// had open is left running.
			if(!alreadyCreatedDTE)
				dte.Quit();
			// A failure on the thread is thrown here, on the caller's thread, once the instance is quit.
			if(inst.error != null)
				throw inst.error;
		}

		private void InstallInternal()
		{
			Register();
			try
			{
				InstallControl();
			}
			catch(Exception ex)
			{
				// Kept for Install: an exception left unhandled here would end the setup process.
				this.error = ex;
			}
			Revoke();
			// Collecting and waiting for finalizers lets the COM wrappers created on this thread
			// be released before it exits.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		private void InstallControl()
		{
			//create a new solution
			string tempFile = System.IO.Path.GetTempFileName();
			System.IO.File.Delete(tempFile);
			string name = System.IO.Path.GetFileNameWithoutExtension(tempFile);
			string solutionDir = string.Format(@"{0}{1}",
				System.IO.Path.GetTempPath(), name);
			string tempName = "dummyproj";
			
			Solution2 sol = this.dte.Solution as Solution2;
			string projectTemplatePath = sol.GetProjectTemplate("WindowsApplication.zip", "CSharp");
			
			// A solution with a Windows Forms project is opened first; toolbox items are added
			// while that project is open.
			sol.AddFromTemplate(projectTemplatePath, solutionDir, tempName, false);
			
			//grab the ToolBoxTabs
			EnvDTE.Window wnd = dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
			EnvDTE.ToolBoxTabs tabs = (wnd.Object as EnvDTE.ToolBox).ToolBoxTabs;

			foreach(VSControl ctrl in this.controls)
			{
				if(ctrl.IsToolBoxTab)
				{
					EnvDTE.ToolBoxTab tab = DevEnvironment.GetToolBoxTab(tabs, ctrl.TabName);
					if(tab == null)
						tab = tabs.Add(ctrl.TabName);
				}
				else
				{
					EnvDTE.ToolBoxTab tab = DevEnvironment.GetToolBoxTab(tabs, ctrl.TabName);
					// The second check on IsToolBoxTab can never fail in this branch. Items go
					// only into a tab that already exists, so tab entries must come earlier in the
					// array.
					if(tab != null && !ctrl.IsToolBoxTab)
					{
						tab.Activate();
						tab.ToolBoxItems.Add(tab.Name, ctrl.AssemblyPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
					}
				}
			}
			
			//close the solution and remove its temporary folder
			sol.Close(false);
			System.IO.Directory.Delete(solutionDir, true);
		}

		// ***********************************************************************
		[DllImport("ole32.dll")]
		private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter,
			out IOleMessageFilter oldFilter);

		// ***********************************************************************
		private void Register()
		{
			IOleMessageFilter oldFilter;
			//alter ole filter (if needed) - class implements IOleMessageFilter interface
			Installer2005.CoRegisterMessageFilter(this, out oldFilter);
		}

		// ***********************************************************************
		private void Revoke()
		{
			IOleMessageFilter oldFilter;
			//revert ole filter
			Installer2005.CoRegisterMessageFilter(null, out oldFilter);
		}

		#region IOleMessageFilter Members

		// ***********************************************************************
		public int HandleInComingCall(int dwCallType, IntPtr hTaskCaller,
			int dwTickCount, IntPtr lpInterfaceInfo)
		{
			// Zero lets every incoming call through.
			return 0;
		}

		// ***********************************************************************
		public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount,
					int dwRejectType)
		{
			// Thread call was rejected, so try again
			if(dwRejectType == 2)
				//retry thread call after 200 ms
				return 200;
			else 
				// too busy, cancel call
				return -1;
		}

		// ***********************************************************************
		public int MessagePending(IntPtr hTaskCallee, int dwTickCount,
			int dwPendingType)
		{
			// Two asks COM to keep waiting for the outgoing call.
			return 2;
		}

		#endregion
	}
}
