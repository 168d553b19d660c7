// Stand-in for the map editor's Halo2 library: only the members HEPlugin uses.
using System.IO;

namespace Halo2
{
	public class Map
	{
		public FileStream stream;
		public int SecondaryMagic;

		// The five bools are options of the real library; the stand-in needs none of them.
		public void Open(string file, bool a, bool b, bool c, bool d, bool e)
		{
			stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite);
			BinaryReader br = new BinaryReader(stream);
			stream.Seek(16, SeekOrigin.Begin);
			int indexOffset = br.ReadInt32();
			int indexSize = br.ReadInt32();
			stream.Seek(indexOffset + 4, SeekOrigin.Begin);
			int classes = br.ReadInt32();

			// The meta starts right after the index, at the first tag entry's address
			stream.Seek(indexOffset + 32 + classes * 12 + 8, SeekOrigin.Begin);
			SecondaryMagic = br.ReadInt32() - (indexOffset + indexSize);
		}

		public void Close()
		{
			stream.Close();
		}
	}
}
