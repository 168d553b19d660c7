using System;
using System.IO;
using Xunit;

namespace HEPlugin.Tests
{
	public class PluginTests : IDisposable
	{
		string file = Path.GetTempFileName();

		public PluginTests()
		{
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.map"), file, true);
		}

		public void Dispose()
		{
			File.Delete(file);
		}

		[Fact]
		public void OpenMapAndCloseMapHoldTheMap()
		{
			HEPlugin plugin = new HEPlugin();
			plugin.OpenMap(file);
			Assert.True(plugin.GetOpened());
			plugin.CloseMap();
			Assert.False(plugin.GetOpened());
			// Nothing holds the file any more
			File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
		}
	}
}
