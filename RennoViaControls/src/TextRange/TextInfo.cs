/*
 * Keeps text colouring as an ordered list of runs laid end to end from character 0, each run a
 * length with a fore colour and a back colour. Every lookup walks the runs and sums their lengths
 * until the sum passes character index k. With runs of 3 and 5, k 0..2 falls in run 0 and k 3..7
 * in run 1.
 */
using System;
using System.Collections;
using System.Drawing;


namespace RennoVia.Controls.TextRange
{
	public class TextInfoBlock
	{
        private Color foreColor;
        private Color backColor;
        private int length;

        public TextInfoBlock(int length, Color fC, Color bC)
        {
            this.length = length;
            this.foreColor = fC;
            this.backColor = bC;
        }
        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }
        public Color BackgroundColor
        {
            get { return backColor; }
            set { backColor = value; }
        }
        public int Length
        {
            get { return length; }
            set { length = value; }
        }
	}
    public class TextInfo
	{
        		private TextInfoBlock DefaultBlock
		{
			get{return defaultBlock;}
			set{defaultBlock = value;}
		}
        /// <summary>
        /// Returned by getCharBlock for characters beyond the last run: black on white.
        /// </summary>
        private TextInfoBlock defaultBlock = new TextInfoBlock(0, Color.Black, Color.White);
        ArrayList blocks;
		
		public TextInfo()
		{
			blocks = new ArrayList();
		}

        public void addItem(int l, Color fC, Color bC)
		{
			TextInfoBlock tib = new TextInfoBlock(l, fC, bC);
			blocks.Add(tib);
		}

        /// <summary>
        /// Stores a copy, so later changes to bl leave the stored run unchanged.
        /// </summary>
        public void addItem(TextInfoBlock bl)
        {
            TextInfoBlock tib = new TextInfoBlock(bl.Length, bl.ForeColor, bl.BackgroundColor);
            blocks.Add(tib);
        }

		/// <summary>
		/// Returns the stored run itself, so its setters change the colouring; characters beyond
		/// all runs get defaultBlock. For k ≥ 0 a zero-length run is never returned, because the
		/// loop stops at an earlier run.
		/// </summary>
		public TextInfoBlock getCharBlock(int k)
		{
			int len = 0;
            TextInfoBlock result = new TextInfoBlock(0, Color.Blue, Color.Blue);
			bool found = false;
			for(int i=0;i<blocks.Count; i++)
			{
                len += ((TextInfoBlock)blocks[i]).Length;
				if (len > k)
				{
                    result = (TextInfoBlock)blocks[i];
					found = true;
					break;
				}
			}
			if (!found)
			{
                result = defaultBlock;
			}
			return result;
		}

		/// <summary>
		/// Index of the run holding k; unlike getCharBlock, it throws ArgumentOutOfRangeException
		/// beyond the last run.
		/// </summary>
		public int getCharBlockNumber(int k)
		{
			int len = 0;
			int result = 0;
			bool found = false;
			for(int i=0;i<blocks.Count; i++)
			{
                len += ((TextInfoBlock)blocks[i]).Length;
				if (len > k)
				{
					result = i;
					found = true;
					break;
				}
			}
			if (!found)
			{
				throw new ArgumentOutOfRangeException("No Information for this char");
			}
			return result;
		}
		/// <summary>
		/// Number of characters from k to the end of its run, k included; with runs of 3 and 5, k=4
		/// gives 8-4=4. Throws beyond the last run.
		/// </summary>
		public int getTaleInBlock(int k)
		{
			int len = 0;
			int result = 0;
			bool found = false;
			for(int i=0;i<blocks.Count; i++)
			{
                len += ((TextInfoBlock)blocks[i]).Length;
				if (len > k)
				{
					result = len-k;
					found = true;
					break;
				}
			}
			if (!found)
			{
				throw new ArgumentOutOfRangeException("No Information for this char");
			}
			return result;
		}
        public Color getCharForeColor(int k)
        {
            return this.getCharBlock(k).ForeColor;
        }
        public Color getCharBackColor(int k)
        {
            return this.getCharBlock(k).BackgroundColor;
        }

		public void clear()
		{
			blocks.Clear();
		}
		public int Count
		{
			get {return blocks.Count;}
		}
        public TextInfoBlock this[int index]
		{
			get{return (TextInfoBlock)blocks[index];}
		}
        
    }
    public class TextRangeDrawException : Exception
    {
        public TextRangeDrawException()
            : base("Text range draw error")
        {
        }
        public TextRangeDrawException(string m)
            : base(m)
        {
        }
    }
}
