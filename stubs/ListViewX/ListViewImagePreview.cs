// Stand-in for ListViewX.ListViewImagePreview, the list view that shows picture thumbnails: a
// ListView with the one extra member ImageListView calls.
using System.Windows.Forms;

namespace ListViewX
{
	public class ListViewImagePreview : ListView
	{
		/// <summary>
		/// Repaints every item.
		/// </summary>
		public void RedrawAll()
		{
			Invalidate();
			Update();
		}
	}
}
