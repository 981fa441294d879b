/*
 * Checks that DevEnvironment.GetEnumDescription returns, for each of the four DTEVersion values
 * tested, the ProgID of that version's automation object, or "None" for None.
 */
using System;
using Xunit;

namespace ValreZo.WinForms.Installer.Tests
{
	public class DevEnvironmentTests
	{
		[Fact]
		public void EachVersionGivesTheProgIDOfItsDescription()
		{
			Assert.Equal("VisualStudio.DTE.7", DevEnvironment.GetEnumDescription(DTEVersion.VS2002));
			Assert.Equal("VisualStudio.DTE.7.1", DevEnvironment.GetEnumDescription(DTEVersion.VS2003));
			Assert.Equal("VisualStudio.DTE.8.0", DevEnvironment.GetEnumDescription(DTEVersion.VS2005));
			Assert.Equal("None", DevEnvironment.GetEnumDescription(DTEVersion.None));
		}
	}
}
