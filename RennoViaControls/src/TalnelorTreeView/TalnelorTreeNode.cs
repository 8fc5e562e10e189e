/*
 * Paints a node row and its whole subtree by hand, and steps a three-state check value when the
 * row's checkbox area is clicked. The owning TalnelorTreeView picks a regions array of x offsets
 * in OnPaint and then calls Repaint on each root node, which recurses into its children.
 * OnMouseDown reads the same regions to find which part of the row a click hit, so it relies on
 * the view having painted at least once. The TreeView and every child node are cast to the
 * Talnelor types, so a plain TreeNode or TreeView anywhere in the tree throws
 * InvalidCastException.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace RennoVia.Controls.TalnelorTreeView {
	/// <summary>
	/// Parts of a node row, in the order of the region offsets.
	/// </summary>
	public enum NodeRegion {
		/// <summary>
		/// Each value's integer equals its index in the view's regions array, and OnMouseDown turns
		/// a loop index back into a value with a cast.
		/// </summary>
		NR_EXPAND_COLLAPSE,
		NR_PICTURE,
		NR_CHECKBOX,
		NR_TEXT
	}

	/// <summary>
	/// Tree node that keeps its own three-state check value and paints itself and its children; its
	/// TreeView must be a TalnelorTreeView, as the casts below require.
	/// </summary>
	public class TalnelorTreeNode : TreeNode {
		/// <summary>
		/// This value is kept apart from the base TreeNode.Checked flag, and only Repaint and
		/// OnCheck read it.
		/// </summary>
		protected CheckState nodeCheckState = CheckState.Unchecked;

		public TalnelorTreeNode() {
		}

		public TalnelorTreeNode(string szName, int nImageIndex, int nSelectedImageIndex)
			: base(szName, nImageIndex, nSelectedImageIndex) {
		}

		/// <summary>
		/// Property check status
		/// </summary>
		public CheckState CheckStatus {
			get { return nodeCheckState; }
			set { nodeCheckState = value; }
		}

		/// <summary>
		/// Steps Unchecked to Checked to Indeterminate and back to Unchecked for this node alone,
		/// without passing the state to its parent or children. Refresh repaints the tree so the
		/// new checkbox image appears.
		/// </summary>
		protected virtual void OnCheck() {
			// Определение состояния
			switch (nodeCheckState) {
				case CheckState.Unchecked:
					nodeCheckState = CheckState.Checked;
					break;
				case CheckState.Indeterminate:
					nodeCheckState = CheckState.Unchecked;
					break;
				case CheckState.Checked:
					nodeCheckState = CheckState.Indeterminate;
					break;
			}

			// Обновление дерева
			TreeView.Refresh();
		}

		//*******************************************************
		// Mouse down event processing
		//*******************************************************
		public virtual void OnMouseDown(MouseEventArgs e) {
			TalnelorTreeView tntv = (TalnelorTreeView)TreeView;
			NodeRegion regionPos = NodeRegion.NR_TEXT;

			// Определение области
			for (int i = 0; i < tntv.regions.Length; ++i) {
				Point regionPoint = tntv.regions[i];
				// Without pictures the offsets are 0, 16, 16, 32, so whenever index 1 matches,
				// index 2 matches too and NR_PICTURE is never chosen.
				if (e.X > regionPoint.X + Bounds.X) {
					regionPos = (NodeRegion)i;
				}
			}

			// Обработка события 
			switch (regionPos) {
				case (NodeRegion.NR_CHECKBOX):
					OnCheck();
					break;

				case (NodeRegion.NR_TEXT):
					// Перерисовка дерева
					TreeView.Refresh();
					break;

				case (NodeRegion.NR_PICTURE):
				case (NodeRegion.NR_EXPAND_COLLAPSE):
					break;
			}
		}

		//*******************************************************
		// Paint processing
		//*******************************************************
		public void Repaint(Graphics g) {
			TalnelorTreeView tntv = (TalnelorTreeView)TreeView;
			Font font = TreeView.Font;

			// A node with children draws its vertical connector here. The line runs from the
			// previous sibling's middle, or from this node's own top, down to the next sibling's
			// middle, or to its own middle if it is the last sibling.
			if (Nodes.Count > 0) {
				// Инициализация пера и кисти 
				HatchBrush hb = new HatchBrush(HatchStyle.Percent50, Color.Gray, Color.White);
				Pen p = new Pen(hb);



				Point curPt = new Point(tntv.regions[0].X + Bounds.X, Bounds.Y);
				Rectangle curRect = new Rectangle(curPt, SystemInformation.SmallIconSize);

				TalnelorTreeNode prevNode = (TalnelorTreeNode)PrevNode;
				int prevNodeY = 0;
				if (prevNode != null) {
					// "Узел между-узлами..." 
					prevNodeY = prevNode.Bounds.Top + prevNode.Bounds.Height / 2;
				} else {
					// Если это корневой узел
					prevNodeY = Bounds.Top;

					// The first root node has no line above it, so its connector starts at its own
					// middle.
					if (Parent == null)
						prevNodeY += Bounds.Height / 2;
				}

				// The connector runs down the horizontal centre of the small-icon box at the first
				// region offset.
				Point prevNodePt = new Point(curRect.Left + curRect.Width / 2, prevNodeY);

				TalnelorTreeNode nextNode = (TalnelorTreeNode)NextNode;
				int nextNodeY = 0;
				if (nextNode != null) {
					// "Узел между-узлами ..." 
					nextNodeY = nextNode.Bounds.Top + nextNode.Bounds.Height / 2;
				} else {
					// Если это узел с '+' или '-' закрывающая скобка прибавляется к нижней части узла
					nextNodeY = Bounds.Top + Bounds.Height / 2;
				}

				Point nextNodePt = new Point(prevNodePt.X, nextNodeY);
				// Рисование вертикальной скобки закрытия/открытия узлов 
				g.DrawLine(p, prevNodePt, nextNodePt);
				p.Dispose();
				hb.Dispose();
			}

			// Если узел видим ... 
			if (IsVisible) {
				// Инициализация пера и кисти 
				HatchBrush hb = new HatchBrush(HatchStyle.Percent50, Color.Gray, Color.White);
				Pen p = new Pen(hb);

				ImageAttributes attrib = new ImageAttributes();
				attrib.SetColorKey(Color.Transparent, Color.Transparent);

				int nSmallIconSizeHeight = SystemInformation.SmallIconSize.Height;

				Point curPt = new Point(tntv.regions[0].X + Bounds.X, Bounds.Y);
				Rectangle curRect = new Rectangle(curPt, SystemInformation.SmallIconSize);

				// Если нет дочерних узлов
				if (Nodes.Count == 0) {
					// Рисование вертикальной скобки закрытия/открытия узлов
					Point lineStart = new Point(curRect.Left + curRect.Width / 2, Bounds.Top);
					// A leaf runs its line down the full row, or only to its middle when it is the
					// last sibling, so the branch ends in an L shape.
					TalnelorTreeNode nextNode = (TalnelorTreeNode)NextNode;
					int nextNodeY = 0;
					if (nextNode == null)
						nextNodeY = Bounds.Top + Bounds.Height / 2;
					else
						nextNodeY = Bounds.Bottom;

					Point lineEnd = new Point(lineStart.X, nextNodeY);
					g.DrawLine(p, lineStart, lineEnd);
				}

				// Рисование горизонтальной скобки закрытия/открытия узлов
				Point topPoint = new Point(curRect.Left + curRect.Width / 2, curRect.Top + nSmallIconSizeHeight / 2);
				Point branchEnd = new Point(curRect.Right, topPoint.Y);
				g.DrawLine(p, topPoint, branchEnd);

				// Рисование кнопки открытия/закрытия узла
				if (Nodes.Count > 0) {
					// Image 0 of the plus/minus list is shown for an expanded node and image 1 for
					// a collapsed one.
					int nIndex = IsExpanded ? 0 : 1;
					Image img = tntv.imageListPlusMinus.Images[nIndex];
					g.DrawImage(img, curRect, 0, 0, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height, GraphicsUnit.Pixel, attrib);
				}

				// Рисование "чекбокса"
				if (tntv.imageListCheckBox != null) {
					// Images 0, 1 and 2 stand for unchecked, checked and indeterminate, so the
					// list needs at least three images.
					Image img = tntv.imageListCheckBox.Images[0];
					switch (nodeCheckState) {
						case CheckState.Unchecked:
							img = tntv.imageListCheckBox.Images[0];
							break;
						case CheckState.Indeterminate:
							img = tntv.imageListCheckBox.Images[2];
							break;
						case CheckState.Checked:
							img = tntv.imageListCheckBox.Images[1];
							break;
					}

					Point checkBoxPoint = new Point(tntv.regions[2].X + Bounds.X, tntv.regions[2].Y + Bounds.Y);
					Rectangle rc = new Rectangle(checkBoxPoint, SystemInformation.SmallIconSize);
					g.DrawImage(img, rc, 0, 0, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height, GraphicsUnit.Pixel, attrib);
				}

				// Рисование картинки
				if (TreeView.ImageList != null && ImageIndex != -1) {
					// The picture is drawn only when the view has an ImageList, and that is also
					// when OnPaint picks the offsets that leave room for it.
					Image icoImage = TreeView.ImageList.Images[ImageIndex];
					Rectangle rcDest = new Rectangle(Bounds.Location.X + tntv.regions[1].X, Bounds.Location.Y + tntv.regions[1].Y, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);
					g.DrawImage(icoImage, rcDest, 0, 0, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height, GraphicsUnit.Pixel, attrib);
				}

				// Рисование выделения текста
				if (IsSelected) {
					// The highlight is sized to the measured text, not to Bounds, so it covers
					// only the label.
					SizeF szTextSize = g.MeasureString(Text, font);
					Rectangle rc = new Rectangle(Bounds.X + tntv.regions[3].X, Bounds.Y + tntv.regions[3].Y, (int)szTextSize.Width, (int)szTextSize.Height);
					g.FillRectangle(SystemBrushes.HotTrack, rc);
					g.DrawRectangle(p, rc);
					g.DrawString(Text, font, SystemBrushes.HighlightText, Bounds.X + tntv.regions[3].X, Bounds.Y);
				} else
					g.DrawString(Text, font, SystemBrushes.ControlText, Bounds.X + tntv.regions[3].X, Bounds.Y);

				// Очистка ресурсов
				p.Dispose();
				hb.Dispose();
				attrib.Dispose();
			}

			// Рисование узлов
			foreach (TalnelorTreeNode ntn in Nodes) {
				// Repaint recurses into every child, collapsed or not, while the IsVisible check
				// above keeps hidden rows from drawing their icons and text.
				ntn.Repaint(g);
			}
		}
	}
}
