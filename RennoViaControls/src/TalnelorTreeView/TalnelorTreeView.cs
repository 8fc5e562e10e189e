using System.Windows.Forms;
using System.Drawing;

namespace RennoVia.Controls.TalnelorTreeView {
	/// <summary>
	/// Owner-painted tree.
	/// </summary>
	public class TalnelorTreeView : TreeView {
		private System.ComponentModel.IContainer components;
		// Горизонтальная скролл-бар
		private const int WM_HSCROLL = 276;
		// Вертикальная скролл-бар
		private const int WM_VSCROLL = 277;

		public System.Windows.Forms.ImageList imageListPlusMinus;
		public System.Windows.Forms.ImageList imageListCheckBox;
		/// <summary>
		/// Active offset table, chosen on each paint by whether ImageList is set; hit testing reads
		/// the one chosen last.
		/// </summary>
		public Point[] regions;
		public Point[] regions_with_pictures;
		public Point[] regions_without_pictures;

		public TalnelorTreeView() {
			InitializeComponent();
			regions_with_pictures = new Point[] { new Point(0, 0), new Point(16, 0), new Point(32, 0), new Point(48, 0) };
			regions_without_pictures = new Point[] { new Point(0, 0), new Point(16, 0), new Point(16, 0), new Point(32, 0) };
		}

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TalnelorTreeView));
			this.imageListCheckBox = new System.Windows.Forms.ImageList(this.components);
			this.imageListPlusMinus = new System.Windows.Forms.ImageList(this.components);
			// 
			// imageListCheckBox
			// 
			this.imageListCheckBox.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListCheckBox.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListCheckBox.ImageStream")));
			this.imageListCheckBox.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageListPlusMinus
			// 
			this.imageListPlusMinus.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListPlusMinus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListPlusMinus.ImageStream")));
			this.imageListPlusMinus.TransparentColor = System.Drawing.Color.Transparent;
			this.BackColor = System.Drawing.SystemColors.Window;			
		}

		//****************************************************
		// Expand event handling
		//****************************************************
		protected override void OnBeforeExpand(TreeViewCancelEventArgs e) {
			// Redraw stays suspended until OnAfterExpand calls EndUpdate, so the change shows in
			// one repaint.
			BeginUpdate();
			base.OnBeforeExpand(e);
			// A cancelled expansion gets no OnAfterExpand, so redraw is resumed here.
			if (e.Cancel)
				EndUpdate();

		}

		protected override void OnAfterExpand(TreeViewEventArgs e) {
			EndUpdate();
			base.OnAfterExpand(e);
		}

		//****************************************************
		// Collapse event handling
		//****************************************************
		protected override void OnBeforeCollapse(TreeViewCancelEventArgs e) {
			BeginUpdate();
			base.OnBeforeCollapse(e);
			if (e.Cancel)
				EndUpdate();
		}

		protected override void OnAfterCollapse(TreeViewEventArgs e) {
			EndUpdate();
			base.OnAfterCollapse(e);
		}

		//****************************************************
		// Paint event handling
		//****************************************************

		protected override void OnPaint(PaintEventArgs e) {
			// Если используются рисунки - значит будут смейщнные координаты
			if (ImageList == null)
				regions = regions_without_pictures;
			else
				regions = regions_with_pictures;

			// Рисование дерева
			foreach (TalnelorTreeNode ntn in Nodes)
				ntn.Repaint(e.Graphics);
		}

		//****************************************************
		// Mouse click event handling
		//****************************************************
		protected override void OnMouseDown(MouseEventArgs e) {
			// Mono hands a clicked control the focus only while its form holds it, which it
			// never does without a window manager.
			Focus();
			// Base handling runs first so selection is updated before the node repaints.
			base.OnMouseDown(e);
			TalnelorTreeNode absoluteNode = (TalnelorTreeNode)GetNodeAt(e.X, e.Y);
			if (absoluteNode != null)
				absoluteNode.OnMouseDown(e);
		}

		//****************************************************
		// Scrollbar event handling
		//****************************************************

		protected override void OnKeyDown(KeyEventArgs e) {
			switch (e.KeyCode) {
				// PageUp ight have been pressed;
				case Keys.PageUp:
				// PageDown might have been pressed;
				case Keys.PageDown:
					// The empty pair ends with EndUpdate, which repaints the whole control after
					// paging.
					BeginUpdate();
					EndUpdate();
					break;
			}
			base.OnKeyDown(e);
		}

		protected override void WndProc(ref Message m) {
			switch (m.Msg) {
				// We got a vertical scroll message.
				case WM_VSCROLL:
					// 276 and 277 are the Win32 WM_HSCROLL and WM_VSCROLL codes; the pair runs
					// before base handles the scroll.
					BeginUpdate();
					EndUpdate();
					break;
				// We got a horisontal scroll message.
				case WM_HSCROLL:
					BeginUpdate();
					EndUpdate();
					break;
			}

			base.WndProc(ref m);
		}
	}
}
