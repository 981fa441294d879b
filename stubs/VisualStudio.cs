// A plain stand-in for Visual Studio's automation object (EnvDTE.DTE), which these machines lack: not
// Visual Studio, only a toolbox and a solution that answer the members src/ calls, and record what a
// test reads. Forwarder hands each EnvDTE call to the member of the same name on these classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace ValreZo.WinForms.Installer.Tests
{
	// =======================================================================
	public class Forwarder : RealProxy, IRemotingTypeInfo
	{
		private object target;
		private string typeName;

		private Forwarder(object target) : base(typeof(MarshalByRefObject))
		{
			this.target = target;
		}

		public static object Wrap(object target)
		{
			return new Forwarder(target).GetTransparentProxy();
		}

		public string TypeName
		{
			get { return this.typeName; }
			set { this.typeName = value; }
		}

		public bool CanCastTo(Type fromType, object o)
		{
			return fromType.IsInterface;
		}

		public override IMessage Invoke(IMessage message)
		{
			IMethodCallMessage call = (IMethodCallMessage)message;
			object result;
			try
			{
				result = this.target.GetType().GetMethod(call.MethodName).Invoke(this.target, call.Args);
			}
			catch(TargetInvocationException ex)
			{
				return new ReturnMessage(ex.InnerException, call);
			}

			if(result is IEnumerator)
			{
				// A copy, so that items can be deleted while the caller enumerates.
				ArrayList copy = new ArrayList();
				for(IEnumerator e = (IEnumerator)result; e.MoveNext(); )
					copy.Add(Wrap(e.Current));
				result = copy.GetEnumerator();
			}
			else if(result != null && !(result is string) && !result.GetType().IsValueType)
				result = Wrap(result);
			return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
		}
	}

	// =======================================================================
	public class VisualStudio
	{
		public List<string> Commands = new List<string>();
		public bool HasQuit;
		public ToolBox Box = new ToolBox();
		private Solution solution = new Solution();

		public object Windows
		{
			get { return new Window(this.Box); }
		}

		public Solution Solution
		{
			get { return this.solution; }
		}

		public void ExecuteCommand(string command, string args)
		{
			this.Commands.Add(command);
		}

		public void Quit()
		{
			this.HasQuit = true;
		}
	}

	// =======================================================================
	// Both the Windows collection and the toolbox window it gives.
	public class Window
	{
		private ToolBox box;

		public Window(ToolBox box)
		{
			this.box = box;
		}

		public object Item(object kind)
		{
			if(!EnvDTE.Constants.vsWindowKindToolbox.Equals(kind))
				throw new ArgumentException("No window of kind " + kind);
			return this;
		}

		public object Object
		{
			get { return this.box; }
		}
	}

	// =======================================================================
	// Both the toolbox and its ToolBoxTabs.
	public class ToolBox
	{
		public ArrayList Tabs = new ArrayList();

		public object ToolBoxTabs
		{
			get { return this; }
		}

		public IEnumerator GetEnumerator()
		{
			return this.Tabs.GetEnumerator();
		}

		public ToolBoxTab Add(string name)
		{
			ToolBoxTab tab = new ToolBoxTab(this, name);
			this.Tabs.Add(tab);
			return tab;
		}

		public ToolBoxTab Tab(string name)
		{
			foreach(ToolBoxTab tab in this.Tabs)
			{
				if(tab.Name == name)
					return tab;
			}
			return null;
		}
	}

	// =======================================================================
	// Both a tab and its ToolBoxItems; a new tab holds the "Pointer" item.
	public class ToolBoxTab
	{
		private ToolBox box;
		private string name;
		public ArrayList Items = new ArrayList();

		public ToolBoxTab(ToolBox box, string name)
		{
			this.box = box;
			this.name = name;
			this.Items.Add(new ToolBoxItem(this, "Pointer"));
		}

		public string Name
		{
			get { return this.name; }
		}

		public string[] ItemNames
		{
			get
			{
				string[] names = new string[this.Items.Count];
				for(int i = 0; i < names.Length; i++)
					names[i] = ((ToolBoxItem)this.Items[i]).Name;
				return names;
			}
		}

		public void Activate()
		{
		}

		public void Delete()
		{
			this.box.Tabs.Remove(this);
		}

		public object ToolBoxItems
		{
			get { return this; }
		}

		public int Count
		{
			get { return this.Items.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		// Only the .NET component format is called: one item for each public, non-abstract
		// component type of the assembly at the path given as data.
		public ToolBoxItem Add(string name, object data, EnvDTE.vsToolBoxItemFormat format)
		{
			ToolBoxItem added = null;
			foreach(Type type in Assembly.LoadFile((string)data).GetTypes())
			{
				if(type.IsPublic && !type.IsAbstract && typeof(IComponent).IsAssignableFrom(type))
				{
					added = new ToolBoxItem(this, type.Name);
					this.Items.Add(added);
				}
			}
			return added;
		}
	}

	// =======================================================================
	public class ToolBoxItem
	{
		private ToolBoxTab tab;
		private string name;

		public ToolBoxItem(ToolBoxTab tab, string name)
		{
			this.tab = tab;
			this.name = name;
		}

		public string Name
		{
			get { return this.name; }
		}

		public void Select()
		{
		}

		public void Delete()
		{
			this.tab.Items.Remove(this);
		}
	}

	// =======================================================================
	public class Solution
	{
		public string OpenedProject;
		public bool IsOpen;

		public string GetProjectTemplate(string template, string language)
		{
			return language + "/" + template;
		}

		public object AddFromTemplate(string fileName, string destination, string projectName, bool exclusive)
		{
			// As Visual Studio does, the project is made in its destination folder.
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(destination, projectName));
			this.OpenedProject = fileName;
			this.IsOpen = true;
			return null;
		}

		public void Close(bool saveFirst)
		{
			this.IsOpen = false;
		}
	}
}
