using System;
using System.IO;
using System.Windows.Forms;
using ChatExaminer.Business;

namespace ChatExaminer.UI.OpenWizard
{
	public partial class SelectBaseForm
	{
		/// <summary>
		/// Save Paths: writes the listed bases of each type into the SavesAutoSearch folder that
		/// the constructor reads them back from.
		/// </summary>
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			string pth = Application.UserAppDataPath;
			pth = pth.Substring(0, pth.LastIndexOf(Path.DirectorySeparatorChar));
			pth = pth.Substring(0, pth.LastIndexOf(Path.DirectorySeparatorChar));
			pth += "\\SavesAutoSearch";
			try
			{
				Directory.CreateDirectory(pth);
				for (int i = 0; i < this.countBases; i++)
				{
					int count = 0;
					foreach (ListViewItem item in this.listViewPaths.Items)
						if (item.SubItems[0].Text == page.GetNameBase(i))
							count++;
					this.SerializeBase(pth, page.GetNameBase(i), count);
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex, false);
			}
		}
	}
}
