/*
 * Builds an RTF document in a StringBuilder. A constructor writes the header with its font and
 * color table, Append and AppendLine add escaped text after color codes, and Flush finishes the
 * body, after which Rtf holds the full document. The color-to-code tables are static, so every
 * instance uses the mapping set by the most recent constructor. The parameterless constructor uses
 * a fixed three-color table, while the other builds the table from the given colors and keeps that
 * header in headerColor, which Flush uses to find where the body starts.
 */
using System;
using System.Text;
using System.Collections;
using System.Drawing;


namespace ChatExaminer.Business
{
	public class RtfBuilder
	{
		protected StringBuilder rtf;
		private static string header;
		/// <summary>
		/// Static and shared. Empty means the fixed header is in use; otherwise it holds the header
		/// built from caller colors, and Flush uses its length to skip it.
		/// </summary>
		private static string headerColor;
		/// <summary>
		/// RTF paragraph break; its trailing space ends the control word.
		/// </summary>
		private const string Ret = @"\par ";

		public string Rtf
		{
			get{return rtf.ToString();}
		}

		protected static Hashtable colors;
		protected static Hashtable styleColors;
		static RtfBuilder()
		{
			// The color table lists auto, blue, black and red, so \cf1 is blue, \cf2 black and
			// \cf3 red, matching the entries set below.
			header = @"{\rtf1\ansi\ansicpg1251\deff0\deflang1049{\fonttbl{\f0\fswiss\fcharset204 Arial;}}{\colortbl ;\red0\green0\blue255;\red0\green0\blue0;\red255\green0\blue0;}\viewkind4\uc1\pard\lang1033\f0\fs20";
			headerColor = "";
			colors = new Hashtable();	
			styleColors=new Hashtable();
			colors[Color.Black] = @"\cf2 ";
			colors[Color.Blue] = @"\cf1 ";
			colors[Color.Red] = @"\cf3 ";
		}

		public RtfBuilder()
		{
			colors = new Hashtable();	
			colors[Color.Black] = @"\cf2 ";
			colors[Color.Blue] = @"\cf1 ";
			colors[Color.Red] = @"\cf3 ";
			rtf = new StringBuilder(RtfBuilder.header);
			headerColor = "";
		}

		public RtfBuilder(Color[] colorsIn, Color[] styleColorsIn)
		{
			headerColor=header;
			int index1=headerColor.IndexOf(";\\");
			int index2=headerColor.LastIndexOf(";}");
			// Cuts out the built-in color entries, leaving an empty color table that ends in ;}
			// and each new color is then inserted before that final ;}.
			headerColor=headerColor.Remove(index1,index2-index1);
			colors.Clear();	
			styleColors.Clear();
			for(int i=0;i<colorsIn.Length;i++)
			{	
				if (!colors.ContainsKey(colorsIn[i]))
				{					
					index2=headerColor.LastIndexOf(";}");					
					headerColor=headerColor.Insert(index2,";\\red"+Convert.ToString(colorsIn[i].R) + "\\green"+Convert.ToString(colorsIn[i].G) + "\\blue"+Convert.ToString(colorsIn[i].B));					
					// Count is read before the key is added, so the first new color gets \cf1,
					// since index 0 is the auto color; e.g. Red then Blue become \cf1 and \cf2.
					colors[colorsIn[i]]="\\cf"+Convert.ToString(colors.Count+1) + " ";					
				}
			}
			for(int j=0;j<styleColorsIn.Length;j++)
			{	
				if (!styleColors.ContainsKey(styleColorsIn[j]))
				{		
					if (!colors.ContainsKey(styleColorsIn[j])){
						colors[styleColorsIn[j]]="\\cf"+Convert.ToString(colors.Count+1) + " ";
						// Count has already grown by the entry just added, so the highlight index
						// equals the new \cf index.
						styleColors[styleColorsIn[j]]="\\highlight"+Convert.ToString(colors.Count) + " ";
						index2=headerColor.LastIndexOf(";}");					
						headerColor=headerColor.Insert(index2,";\\red"+Convert.ToString(styleColorsIn[j].R) + "\\green"+Convert.ToString(styleColorsIn[j].G) + "\\blue"+Convert.ToString(styleColorsIn[j].B));		
					}
					else { 
						string colorIndex=(string)colors[styleColorsIn[j]];							
						// Drops the leading \cf and the trailing space to reuse the existing table
						// index, e.g. \cf2 followed by a space becomes 2.
						colorIndex=colorIndex.Substring(3).Trim();
						styleColors[styleColorsIn[j]]="\\highlight"+colorIndex+ " ";
					}
				}
			}
			rtf = new StringBuilder(headerColor);
		}

		public void Append(string str, Color color)
		{
			// A color missing from the table gives a null lookup, which appends nothing, so the
			// text keeps the previous color.
			rtf.Append(colors[color]);
			// Backslashes are doubled before braces are escaped, so the backslash added for { is
			// not doubled again.
			rtf.Append(str.Replace(@"\", @"\\").Replace("{", @"\{"));
		}

		public void Append(string str, Color fontColor, Color styleColor)
		{
			rtf.Append(colors[fontColor]);
			rtf.Append(styleColors[styleColor]);
			rtf.Append(str.Replace(@"\", @"\\").Replace("{", @"\{"));
		}

		public void AppendLine(string str, Color color)
		{			
			// White is the highlight used for plain lines; if White was not among the style
			// colors, no highlight code is written.
			Append(str, color, Color.White);
			rtf.Append(Ret);
				
		}

		/// <summary>
		/// Must be called exactly once, after all appends. It escapes "}" (the appends escape "\"
		/// and "{" of their text) and turns "\r" into \par in the body only, skipping the header,
		/// then closes the group.
		/// </summary>
		public void Flush()
		{
			if (headerColor=="")
			{
				rtf.Replace("\r",Ret,header.Length,rtf.Length-header.Length);
				rtf.Replace("}",@"\}",header.Length,rtf.Length-header.Length);
			}
			else
			{
				rtf.Replace("\r",Ret,headerColor.Length,rtf.Length-headerColor.Length);
				rtf.Replace("}",@"\}",headerColor.Length,rtf.Length-headerColor.Length);
			}
			rtf.Append("}");
		}
	}
}
