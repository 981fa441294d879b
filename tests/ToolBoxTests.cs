/*
 * Tests toolbox registration against a VisualStudio object that records tabs, items, commands and
 * quitting, reached through Forwarder as an EnvDTE.DTE. Installer2005.Install,
 * DevEnvironment.RegisterControls and UnregisterControls run on lists that mix VSControls built
 * from a tab name alone with ones for ExtendedTree. The tests then read tab contents and flags.
 * The last test calls Installer2005's IOleMessageFilter methods directly.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ValreZo.WinForms.Installer.Tests
{
	// The control that the tests register: the one public component type of this assembly.
	public class ExtendedTree : TreeView
	{
	}

	public class ToolBoxTests
	{
		private VisualStudio vs = new VisualStudio();

		private EnvDTE.DTE Dte
		{
			// Each read makes a new proxy, but all of them forward to the same vs, so the
			// assertions see what the code did.
			get { return (EnvDTE.DTE)Forwarder.Wrap(this.vs); }
		}

		private static VSControl Control(string tabName)
		{
			return new VSControl(typeof(ExtendedTree), tabName);
		}

		[Fact]
		public void Install2005CreatesTheTabAndAddsTheControlInATemporaryProject()
		{
			// A new tab holds only Pointer, so these names mean ExtendedTree was added once;
			// GetProjectTemplate joins language and template into CSharp/WindowsApplication.zip.
			Installer2005.Install(this.Dte, false, new VSControl[] { new VSControl("ValreZo"), Control("ValreZo") });

			Assert.Equal(new string[] { "Pointer", "ExtendedTree" }, this.vs.Box.Tab("ValreZo").ItemNames);
			Assert.Equal("CSharp/WindowsApplication.zip", this.vs.Solution.OpenedProject);
			Assert.False(this.vs.Solution.IsOpen);
			Assert.True(this.vs.HasQuit);
		}

		[Fact]
		public void Install2005HandsAFailureOnItsThreadToTheCallerAndStillQuits()
		{
			// No file exists at this path, so Assembly.LoadFile in ToolBoxTab.Add throws
			// FileNotFoundException.
			VSControl missing = new VSControl(Path.Combine(Path.GetTempPath(), "Missing.dll"), "ValreZo");

			Assert.IsType<FileNotFoundException>(Record.Exception(delegate { Installer2005.Install(this.Dte, false, new VSControl[] { new VSControl("ValreZo"), missing }); }));
			Assert.True(this.vs.HasQuit);
		}

		[Fact]
		public void RegisterAddsControlsOnlyToTabsThatExistWhateverTheirCase()
		{
			this.vs.Box.Add("General");

			// General exists beforehand and is matched by GENERAL despite the case, so only it
			// receives ExtendedTree.
			DevEnvironment.RegisterControls(this.Dte, true, new VSControl[] { Control("ValreZo"), new VSControl("ValreZo"), Control("GENERAL") });

			Assert.Equal(new string[] { "Pointer" }, this.vs.Box.Tab("ValreZo").ItemNames);
			Assert.Equal(new string[] { "Pointer", "ExtendedTree" }, this.vs.Box.Tab("General").ItemNames);
			Assert.Contains("View.PropertiesWindow", this.vs.Commands);
			Assert.False(this.vs.HasQuit);
		}

		[Fact]
		public void UnregisterRemovesTheControlAndDeletesOnlyAnEmptiedTab()
		{
			DevEnvironment.RegisterControls(this.Dte, true, new VSControl[] { new VSControl("ValreZo"), Control("ValreZo"), new VSControl("Shared"), Control("Shared") });
			// OtherControl keeps Shared holding more than Pointer after ExtendedTree is removed,
			// so Shared must survive while ValreZo is deleted.
			this.vs.Box.Tab("Shared").Items.Add(new ToolBoxItem(this.vs.Box.Tab("Shared"), "OtherControl"));

			DevEnvironment.UnregisterControls(this.Dte, false, new VSControl[] { Control("ValreZo"), new VSControl("ValreZo"), Control("Shared"), new VSControl("Shared") });

			Assert.Null(this.vs.Box.Tab("ValreZo"));
			Assert.Equal(new string[] { "Pointer", "OtherControl" }, this.vs.Box.Tab("Shared").ItemNames);
			Assert.True(this.vs.HasQuit);
		}

		[Fact]
		public void TheMessageFilterRetriesRejectedCallsAndLetsOthersThrough()
		{
			IOleMessageFilter filter = new Installer2005();

			// In COM's IMessageFilter, reject type 2 means retry later and 200 retries after 200
			// ms; -1 cancels, 0 handles the incoming call, and 2 from MessagePending waits with
			// default processing.
			Assert.Equal(200, filter.RetryRejectedCall(IntPtr.Zero, 0, 2));
			Assert.Equal(-1, filter.RetryRejectedCall(IntPtr.Zero, 0, 1));
			Assert.Equal(0, filter.HandleInComingCall(0, IntPtr.Zero, 0, IntPtr.Zero));
			Assert.Equal(2, filter.MessagePending(IntPtr.Zero, 0, 0));
		}
	}
}
