// A short host: does the map editor's part in loading the plugin and no more.
using System;
using System.Windows.Forms;

namespace Example
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			HEPlugin.HEPlugin plugin = new HEPlugin.HEPlugin();
			Console.WriteLine(plugin.PluginName() + " " + plugin.PluginAuthor() + " " + plugin.GetVersion() + " " + string.Join(",", plugin.TagType()));
			plugin.OpenMap(args[0]);
			plugin.LoadTag(0);
			Console.WriteLine("Map opened: " + plugin.GetOpened());

			Form form = new Form();
			form.Text = plugin.PluginName();
			form.ClientSize = plugin.Size;
			form.Controls.Add(plugin);
			form.FormClosed += delegate { plugin.CloseMap(); };
			Application.Run(form);
		}
	}
}
