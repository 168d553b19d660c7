// Stand-in for the map editor's Halo2 library: the plugin only declares a field of this.
namespace Halo2
{
	public class MapIndexItem
	{
	}
}
