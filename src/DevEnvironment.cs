/*
 * Adds and removes Visual Studio toolbox tabs and items through the EnvDTE automation model. The
 * public RegisterControls and UnregisterControls check the DTEVersion flags in the order 2002,
 * 2003, 2005. For each flag they get a DTE from GetDesignTimeEnvironment, which also reports
 * whether that instance was already running, and pass it to the internal overloads, or to
 * Installer2005.Install for 2005 registration. Each of those quits an instance that was started
 * for the call. Tabs are found by name with GetToolBoxTab, and each version's ProgID comes from
 * GetEnumDescription.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Globalization;

namespace ValreZo.WinForms.Installer
{
	// =======================================================================
	[Flags]
	public enum DTEVersion
	{
		None = 0,

		/// <summary>
		/// Each Description is the COM ProgID that GetDesignTimeEnvironment looks up for that
		/// version.
		/// </summary>
		[Description("VisualStudio.DTE.7")]
		VS2002 = 0x01,

		[Description("VisualStudio.DTE.7.1")]
		VS2003 = 0x02,
		
		[Description("VisualStudio.DTE.8.0")]
		VS2005 = 0x04
	}

	// =======================================================================
	public struct VSControl
	{
		/// <summary>
		/// One toolbox entry: either a tab to create or delete (IsToolBoxTab true, only TabName
		/// used) or an assembly whose components belong in the named tab.
		/// </summary>
		public string TabName;
		public string AssemblyPath;
		public Type Control;
		public bool IsToolBoxTab;

		public VSControl(Type control, string tabName)
		{
			this.Control = control;
			this.AssemblyPath = control.Assembly.Location;
			this.TabName = tabName;
			this.IsToolBoxTab = false;
		}

		public VSControl(string assemblyPath, string tabName)
		{
			this.Control = null;
			this.AssemblyPath = assemblyPath;
			this.TabName = tabName;
			this.IsToolBoxTab = false;
		}

		public VSControl(string tabGroupName)
		{
			this.Control = null;
			this.AssemblyPath = "";
			this.TabName = tabGroupName;
			this.IsToolBoxTab = true;
		}
	}

	// =======================================================================
	public class DevEnvironment
	{
		internal DevEnvironment() {}

		/// <summary>
		/// Returns true for a null or empty list without touching any environment. Otherwise it
		/// returns false as soon as a requested version gives no DTE, and later flags are not
		/// handled. Example: VS2003|VS2005 with 2003 unavailable returns false before 2005 is
		/// tried, while earlier versions keep their changes.
		/// </summary>
		public static bool RegisterControls(DTEVersion dteVersion, params VSControl[] controls)
		{
			if(controls == null || controls.Length == 0)
				return true;

			EnvDTE.DTE dte = null;
			bool alreadyCreated = false;

//vs2002
			if((dteVersion & DTEVersion.VS2002) > 0)
			{
				if((dte = GetDesignTimeEnvironment(DTEVersion.VS2002, ref alreadyCreated)) != null)
					RegisterControls(dte, alreadyCreated, controls);
				else
					return false;
			}//vs2003
			if((dteVersion & DTEVersion.VS2003) > 0)
			{
				if ((dte = GetDesignTimeEnvironment(DTEVersion.VS2003, ref alreadyCreated)) != null)
					RegisterControls(dte, alreadyCreated, controls);
				else
					return false;
			}//vs2005
			if((dteVersion & DTEVersion.VS2005) > 0)
			{
				if ((dte = GetDesignTimeEnvironment(DTEVersion.VS2005, ref alreadyCreated)) != null)
				{
					// For 2005 the work runs on an STA thread inside Installer2005, which also
					// quits an instance started here.
					Installer2005.Install(dte, alreadyCreated, controls);
					
				}
				else
					return false;
			}

			return true;
		}
		/// <summary>
		/// Same flow as RegisterControls, but 2005 also goes through the internal
		/// UnregisterControls overload.
		/// </summary>
		public static bool UnregisterControls(DTEVersion dteVersion, params VSControl[] controls)
		{
			if(controls == null || controls.Length == 0)
				return true;

			EnvDTE.DTE dte = null;
			bool alreadyCreated = false;

//			vs2002
			if((dteVersion & DTEVersion.VS2002) > 0)
			{
				if ((dte = GetDesignTimeEnvironment(DTEVersion.VS2002, ref alreadyCreated)) != null)
					UnregisterControls(dte, alreadyCreated, controls);
				else
					return false;
			}//vs2003
			if((dteVersion & DTEVersion.VS2003) > 0)
			{
				if ((dte = GetDesignTimeEnvironment(DTEVersion.VS2003, ref alreadyCreated)) != null)
					UnregisterControls(dte, alreadyCreated, controls);
				else
					return false;
			}//vs2005
			if((dteVersion & DTEVersion.VS2005) > 0)
			{
				if ((dte = GetDesignTimeEnvironment(DTEVersion.VS2005, ref alreadyCreated)) != null)
				{
					UnregisterControls(dte, alreadyCreated, controls);
				}
				else
					return false;
			}

			return true;
		}
		/// <summary>
		/// A tab entry must come before the items for it, because an item entry whose tab is not
		/// found is skipped. The method returns true whenever it returns, and failures leave as
		/// exceptions after the finally block.
		/// </summary>
		internal static bool RegisterControls(EnvDTE.DTE dte, bool alreadyCreatedDTE, VSControl[] controls)
		{
			try
			{
				EnvDTE.Window wnd = dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
				EnvDTE.ToolBoxTabs tabs = (wnd.Object as EnvDTE.ToolBox).ToolBoxTabs;
				dte.ExecuteCommand("View.PropertiesWindow", "");

				foreach(VSControl ctrl in controls)
				{
					if(ctrl.IsToolBoxTab)
					{
						EnvDTE.ToolBoxTab tab = GetToolBoxTab(tabs, ctrl.TabName);
						// Adds the tab only when none of that name exists, so a repeated run makes
						// no duplicate.
						if(tab == null)
							tab = tabs.Add(ctrl.TabName);
					}
					else
					{
						EnvDTE.ToolBoxTab tab = GetToolBoxTab(tabs, ctrl.TabName);
						if(tab != null && !ctrl.IsToolBoxTab)
						{
							tab.Activate();
							tab.ToolBoxItems.Add(tab.Name, ctrl.AssemblyPath, EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
						}
					}
				}
			}
			finally
			{
				// Quit even when a call fails, so that no instance started for this is left running.
				if(!alreadyCreatedDTE)
					dte.Quit();
			}

			return true;
		}
		
		/// <summary>
		/// Entries are handled in list order, so items are removed before a tab check only if they
		/// come first, as in Installer.Uninstall.
		/// </summary>
		internal static bool UnregisterControls(EnvDTE.DTE dte, bool alreadyCreatedDTE, VSControl[] controls)
		{
			try
			{
				EnvDTE.Window wnd = dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);

				EnvDTE.ToolBoxTabs tabs = (wnd.Object as EnvDTE.ToolBox).ToolBoxTabs;
				dte.ExecuteCommand("View.PropertiesWindow", "");

				foreach(VSControl ctrl in controls)
				{
					if(ctrl.IsToolBoxTab)
					{
						EnvDTE.ToolBoxTab tab = GetToolBoxTab(tabs, ctrl.TabName);
						// A tab is deleted only when exactly one item is left in it; an empty tab
						// or one with more items stays.
						if(tab != null && tab.ToolBoxItems.Count == 1)
						{
							tab.Activate();
							tab.Delete();
						}
					}
					else
					{
						EnvDTE.ToolBoxTab tab = GetToolBoxTab(tabs, ctrl.TabName);
						if(tab != null && !ctrl.IsToolBoxTab)
						{
							tab.Activate();

							// If the assembly file is gone, no item of the tab is removed.
							if(File.Exists(ctrl.AssemblyPath))
							{
								Assembly assemb = System.Reflection.Assembly.LoadFile(ctrl.AssemblyPath);
								Type[] types = assemb.GetTypes();

								foreach(EnvDTE.ToolBoxItem item in tab.ToolBoxItems)
								{
									foreach(Type type in types)
									{
										// Suffix match on the full type name, so an item named
										// Grid matches type A.B.Grid; the break deletes each item
										// at most once.
										if(type.FullName.EndsWith(item.Name))
										{
											item.Select();
											item.Delete();
											break;
										}
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				// Quit even when a call fails, so that no instance started for this is left running.
				if(!alreadyCreatedDTE)
					dte.Quit();
			}

			return true;
		}

		/// <summary>
		/// Keeps a running instance only if it accepts a command, and then sets alreadyCreated to
		/// true. Otherwise it creates a new instance from the ProgID and leaves the flag false. It
		/// returns null if the ProgID is not registered.
		/// </summary>
		public static EnvDTE.DTE GetDesignTimeEnvironment(DTEVersion dteVersion, ref bool alreadyCreated)
		{
			alreadyCreated = false;
			string progID = GetEnumDescription(dteVersion);
			EnvDTE.DTE dte;

			try
			{
				dte = (EnvDTE.DTE)Marshal.GetActiveObject (progID);

				try
				{
					dte.ExecuteCommand("View.PropertiesWindow", "");
					alreadyCreated = true;
				}
				catch
				{
					dte = null;
				}
			}
			catch
			{
				dte = null;
			}

			if(dte == null)
			{
				Type type = Type.GetTypeFromProgID(progID);
				if(type!=null)
					dte = (EnvDTE.DTE)Activator.CreateInstance(type);
			}

			return dte;
		}

		internal static EnvDTE.ToolBoxTab GetToolBoxTab(EnvDTE.ToolBoxTabs tabs, string tabName)
		{
			foreach(EnvDTE.ToolBoxTab t in tabs)
			{
				// Case-insensitive comparison under the fixed english culture, so "valrezo
				// winforms" finds "ValreZo WinForms".
				if(english.CompareInfo.Compare(t.Name, tabName, CompareOptions.IgnoreCase) == 0)
					return t;
			}
			return null;
		}

		internal static EnvDTE.ToolBoxItem GetToolBoxItem(EnvDTE.ToolBoxItems items, string itemName)
		{
			foreach(EnvDTE.ToolBoxItem t in items)
			{
				if(english.CompareInfo.Compare(t.Name, itemName, CompareOptions.IgnoreCase) == 0)
					return t;
			}
			return null;
		}

		internal static string GetEnumDescription(Enum value)
		{
			// VS2005 gives "VisualStudio.DTE.8.0"; a member without a Description, such as None,
			// gives its own name.
			FieldInfo fi = value.GetType().GetField(value.ToString());
			Attribute[] attrs = (Attribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
			return attrs.Length>0 ? ((DescriptionAttribute)attrs[0]).Description : value.ToString();
		}

		internal static CultureInfo english = CultureInfo.CreateSpecificCulture("en");
	}
}
