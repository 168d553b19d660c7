using System;
using System.IO;
using System.Windows.Forms;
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

		// Opens the map, clicks Apply To Map once for each status it expects, and closes the map.
		void Click(HEPlugin plugin, params string[] statuses)
		{
			plugin.OpenMap(file);
			foreach (string status in statuses)
			{
				((Button)plugin.Controls.Find("applybtn", true)[0]).PerformClick();
				Assert.Equal(status, plugin.Controls.Find("StatusLbl", true)[0].Text);
			}
			plugin.CloseMap();
		}

		[Fact]
		public void ApplyFlattensEveryCollisionVertex()
		{
			byte[] before = File.ReadAllBytes(file);
			HEPlugin plugin = new HEPlugin();
			Click(plugin, "All Done!", "All Ready Applied!");
			ProgressBar bar = (ProgressBar)plugin.Controls.Find("progressBar1", true)[0];
			Assert.Equal(bar.Maximum, bar.Value);

			// Only z of each 16-byte vertex at 0x1100 changes
			byte[] after = File.ReadAllBytes(file);
			for (int v = 0x1108; v < 0x1130; v += 16)
			{
				Assert.Equal(-10f, BitConverter.ToSingle(after, v));
				Array.Copy(before, v, after, v, 4);
			}
			Assert.Equal(before, after);
		}

		[Fact]
		public void ApplyWithoutScenarioFailsAndCanBeTriedAgain()
		{
			// Give the scnr entry (the second tag entry) another class
			byte[] map = File.ReadAllBytes(file);
			map[0x848] = (byte)'x';
			File.WriteAllBytes(file, map);
			Click(new HEPlugin(), "Unknown Error!", "Unknown Error!");
			Assert.Equal(map, File.ReadAllBytes(file));
		}
	}
}
