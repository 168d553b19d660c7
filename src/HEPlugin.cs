/*
 * A Windows Forms control that rewrites map vertex data in place when its button is clicked.
 * OpenMap must run first, because every read and write goes through map.stream. A click runs
 * FlatMap, then FlatenMap. FlatenMap gets the sbsp block's file offset and its memory magic from
 * BspOffset and BspMagic, which follow pointers from the first scnr index entry that FindTagOffset
 * finds. It then writes -10 as the float at +8 of each 16-byte vertex record, and the DoneYet flag
 * stops a second successful run.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Halo2;

namespace HEPlugin
{
    public class HEPlugin : UserControl
    {
		#region Variables
		// Tag information
        private string[] pluginTagType = { "sbsp" };
		private MapIndexItem tag;
		private string[] ESEntry;
		private UInt16 EOffset;
		private UInt32 ESCount;

		// Opening information
		private bool opened = false;
		private string filename;
		/// <summary>
		/// Created by OpenMap and released by CloseMap, so the click handlers need an opened map.
		/// </summary>
		private Map map;

		#endregion

		#region Constructor
		public HEPlugin()
		{
			InitializeComponent();
		}
		#endregion

		#region Exported Functions
		public bool GetOpened() { return opened; }
		public string GetVersion() { return Application.ProductVersion; }
		public void OpenMap(String fn)
		{
			filename = fn;

			// Open map file here into a mapfile class variable
			map = new Map();
			map.Open(filename, true, true, false, false, false);
			opened = true;

		}
		public void CloseMap()
		{
			// Close map here
			map.Close();
			opened = false;
		}
		public String[] TagType() { return pluginTagType; }
		#endregion

		#region Plugin Information
		const string pluginName = "WallWalker";
		const string pluginAuthor = "PrilaVia";

		public string PluginName() { return pluginName; }
		public string PluginAuthor() { return pluginAuthor; }
		#endregion
		#region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            
			base.Dispose(disposing);
        }
		#endregion

		#region Control Code
        private IContainer components;
        private GroupBox Box1;
        private ProgressBar progressBar1;
        private Button applybtn;
        private Label StatusLbl;

        private void InitializeComponent()
        {
            this.Box1 = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.applybtn = new System.Windows.Forms.Button();
            this.StatusLbl = new System.Windows.Forms.Label();
            this.Box1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Box1
            // 
            this.Box1.Controls.Add(this.progressBar1);
            this.Box1.Controls.Add(this.applybtn);
            this.Box1.Location = new System.Drawing.Point(8, 8);
            this.Box1.Name = "Box1";
            this.Box1.Size = new System.Drawing.Size(240, 80);
            this.Box1.TabIndex = 2;
            this.Box1.TabStop = false;
            this.Box1.Text = "Walk Through Walls";
            this.progressBar1.Location = new System.Drawing.Point(8, 16);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(224, 24);
            this.progressBar1.TabIndex = 3;
            this.applybtn.Location = new System.Drawing.Point(8, 48);
            this.applybtn.Name = "applybtn";
            this.applybtn.Size = new System.Drawing.Size(224, 23);
            this.applybtn.TabIndex = 2;
            this.applybtn.Text = "Apply To Map";
            this.applybtn.Click += new System.EventHandler(this.applybtn_Click_1);
            this.StatusLbl.Location = new System.Drawing.Point(8, 88);
            this.StatusLbl.Name = "StatusLbl";
            this.StatusLbl.Size = new System.Drawing.Size(240, 24);
            this.StatusLbl.TabIndex = 4;
            this.Controls.Add(this.StatusLbl);
            this.Controls.Add(this.Box1);
            this.Name = "HEPlugin";
            this.Size = new System.Drawing.Size(440, 288);
            this.Load += new System.EventHandler(this.HEPlugin_Load);
            this.Box1.ResumeLayout(false);
        
            this.ResumeLayout(false);

        }

        private void HEPlugin_Load(object sender, EventArgs e)
        {

        }


		#endregion
		#region Tag Gathering and Loading
		/// <summary>
		/// Always reports success without reading any tag.
		/// </summary>
		public bool LoadTag(int itemNumber)
		{
			return true;
		}
		#endregion

		/// <summary>
		/// Wraps map.stream in a reader and writer, runs the rewrite with height -10 and leaves
		/// them open, so the stream is not closed here.
		/// </summary>
		private void FlatMap()
		{
			BinaryReader br = new BinaryReader(map.stream);
			BinaryWriter bw = new BinaryWriter(map.stream);
			FlatenMap(bw, br, -10);
		}

		//  Used to get the memmagic
		int BspMagic(BinaryReader br)
		{
			// The scnr pointers at +8 and +532 hold memory addresses, so SecondaryMagic is
			// subtracted from each to get a file offset before it can be read.
			int index = FindTagOffset(br, "scnr", 1, 0, false);
			int offsetoftag = ReadLoc(br, index + 8);
			int scnr2 = offsetoftag - Convert.ToInt32(map.SecondaryMagic);
			int bsp2 = ReadLoc(br, scnr2 + 532) - Convert.ToInt32(map.SecondaryMagic);
			int UnknownPointer = ReadLoc(br, bsp2 + 8);
			return UnknownPointer; //  Return UnknownPointer becasue we need this as a memmagic to get the offset for the newly found map tag

		}

		/// <summary>
		/// Reads the index header pointer at file offset 16, then skips 32 header bytes plus 12
		/// bytes per item in its first count. For example, header 0x1000 with itags 10 gives
		/// tags_start 0x1098. It then scans 16-byte entries for the FoundDeap-th match, returning 0
		/// if there are fewer matches.
		/// </summary>
		int FindTagOffset(BinaryReader br, string Tag, int FoundDeap, int AddOffset, bool IsOffset)
		{
			int ifiles_header = ReadLoc(br, 16);
			int itags = ReadLoc(br, ifiles_header + 4);
			int tags_start = ifiles_header + 32 + itags * 12;
			int item_count = ReadLoc(br, ifiles_header + 24); //  Index File Item count at header offset(24)
			int tags_end = tags_start + item_count * 16;
			int FoundCount = 0;
			int Value = 0;

			for (long entry = tags_start; entry < tags_end; entry += 16) //  Find Map Tag Using A For Loop
			{
				if (ReadLocString(br, entry) == Tag) 
				{
					FoundCount++;
					// Later matches are still scanned but do not change Value.
					if (FoundCount == FoundDeap) //  If you want to get to the 3rd map of that name say, instead of the 1st the loop would just then get to the third one
						if (IsOffset) 
							Value = ReadLoc(br, entry + AddOffset); 
						else Value = Convert.ToInt32(entry + AddOffset);
				}
			}
			return Value;
		}

		// used to find the offset of sbsp tag
		int BspOffset(BinaryReader br)
		{
			// Follows the same chain as BspMagic but returns the int at offset 0 of the block
			// instead of +8.
			int index = FindTagOffset(br, "scnr", 1, 0, false);
			int offsetoftag = ReadLoc(br, index + 8);
			int scnr2 = offsetoftag - Convert.ToInt32(map.SecondaryMagic);
			int bsp2 = ReadLoc(br, scnr2 + 532) - Convert.ToInt32(map.SecondaryMagic);
			int LenPointer = ReadLoc(br, bsp2);
			return LenPointer;

		}

		/// <summary>
		/// The vertex table pointer is converted with magic and rebased on off. The end is the
		/// count at +0x38 times 16. For example, 100 vertices gives 1600 bytes.
		/// </summary>
		void FlatenMap(BinaryWriter bw, BinaryReader br, float tHeight)
		{
			int off = BspOffset(br);
			int magic = BspMagic(br);

			int lmOff = ReadLoc(br, off + 40) - magic;
			int vtOff = ReadLoc(br, off + lmOff + 0x3C) - magic + off;
			int eOff = vtOff + ReadLoc(br, off + lmOff + 0x38) * 0x10;

			// Counted in bytes, so each 16-byte record advances the bar by 16, and 100 records
			// fill a maximum of 1600.
			progressBar1.Maximum = eOff - vtOff;

			// Each 0x10-byte vertex gets tHeight in its float at +8.
			for (long verts = vtOff; verts < eOff; verts += 0x10) // the length of the vertices is in bytes
			{
				WriteFloat(bw, verts + 8, tHeight);
				progressBar1.Increment(0x10);
			}


		}

		int ReadLoc(BinaryReader br, long Offset)
		{
			br.BaseStream.Seek(Offset, SeekOrigin.Begin);
			return br.ReadInt32();
		}

		/// <summary>
		/// The four class characters are stored reversed, so reading "rncs" returns "scnr" for
		/// comparison.
		/// </summary>
		string ReadLocString(BinaryReader br, long Offset)
		{
			br.BaseStream.Seek(Offset, SeekOrigin.Begin);
			string chars = new string(br.ReadChars(4));
			char[] reverse = chars.ToCharArray();
			Array.Reverse(reverse);
			string str = new string(reverse);
			
			return str;

		}

		void WriteLoc(BinaryWriter bw, long Offset, int Value) //  Set Data In Map As Int Value
		{
			bw.BaseStream.Seek(Offset, SeekOrigin.Begin);
			bw.Write(Value);

		}

		/// <summary>
		/// BinaryWriter stores the float as 4 little-endian bytes at the seek position.
		/// </summary>
		void WriteFloat(BinaryWriter bw, long Offset, float Value) //  Set Data In Map As Float Value
		{
			bw.BaseStream.Seek(Offset, SeekOrigin.Begin);
			bw.Write(Value);

		}

		private void applybtn_Click(object sender, EventArgs e)
		{
			BinaryReader br = new BinaryReader(map.stream);
			BinaryWriter bw = new BinaryWriter(map.stream);
			FlatenMap(bw, br, -10);

			bw.Close();
			br.Close();
		}

		/// <summary>
		/// Set only after a successful run, so a failed attempt can be retried.
		/// </summary>
		private bool DoneYet = false;

		private void applybtn_Click_1(object sender, EventArgs e)
		{
			if (!DoneYet)
			{
				try
				{
					FlatMap();
					DoneYet = true;
					StatusLbl.Text = "All Done!";
				}
				catch { StatusLbl.Text = "Unknown Error!"; }
			}
			else StatusLbl.Text = "All Ready Applied!";
		}




		private bool tmpVal = false;
    }
}
