/*
 * Tests the custom controls on a shown form: the hex and text views bound to one HexManager, the
 * stream-backed hex views, both text range controls, Repeater, TalnelorTreeView and ToolPanel.
 * Helpers build patterned byte buffers, expose the protected state of StreamHexViewControl through
 * a subclass, and call protected handlers by reflection, so drags, keys and clicks are driven
 * without real input. Each test then checks the resulting state: shared selection, the buffered
 * window of bytes, selection ranges, row layout, selection events, check box states and cancelled
 * closing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using RennoVia.Controls.HexView;
using RennoVia.Controls.Repeater;
using RennoVia.Controls.StreamControls;
using RennoVia.Controls.TalnelorTreeView;
using RennoVia.Controls.TextRange;
using RennoVia.Controls.WindowContainer;
using Xunit;

namespace ChatExaminer.Tests
{
	public class ControlsTests
	{
		/// <summary>
		/// Values run from 0 to 250 and repeat, so a buffer has no long runs of equal bytes; for
		/// example, byte 300 holds 49. An offset mix-up therefore shows in the compared byte.
		/// </summary>
		static byte[] Bytes(int count)
		{
			byte[] data = new byte[count];
			for (int i = 0; i < count; i++)
				data[i] = (byte)(i % 251);
			return data;
		}

		/// <summary>
		/// The subclass reaches the protected buffer, firstVisibleByte and selection ends. The
		/// assertions use view[offset] as the index into buffer for a stream offset.
		/// </summary>
		class ProbeStreamHexView : StreamHexViewControl
		{
			public byte[] Window { get { return buffer; } }
			public int FirstByte { get { return firstVisibleByte; } }
			public int FirstSelected { get { return firstSelectedByte; } }
			public int LastSelected { get { return lastSelectedByte; } }
			public void ScrollTo(int line) { vScrollBar.Value = line; }
		}

		/// <summary>
		/// Walks from the control's own type up through its base types and invokes the first method
		/// of that name declared on one of them, public or not. A name that no type in the chain
		/// declares ends in a NullReferenceException once the walk passes object.
		/// </summary>
		static object Call(Control control, string method, params object[] args)
		{
			for (Type type = control.GetType(); ; type = type.BaseType)
			{
				MethodInfo found = type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (found != null)
					return found.Invoke(control, args);
			}
		}

		/// <summary>
		/// Sends a move with the left button held and a click count of 0.
		/// </summary>
		static void MouseMove(Control control, int x, int y)
		{
			Call(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, x, y, 0));
		}

		[Fact]
		public void HexViewAndManagedTextRangeShareDataAndSelection()
		{
			HexManager manager = new HexManager();
			HexViewControl hex = new HexViewControl();
			ManagedTextRange text = new ManagedTextRange();
			hex.Manager = manager;
			text.Manager = manager;
			using (UiHelper.Show(hex, text))
			{
				byte[] data = Encoding.ASCII.GetBytes("0123456789abcdefghijklmnopqrstuvwxyz");
				// Setting Data on the manager reaches the text view as well, so its BinaryData
				// holds the same bytes.
				manager.Data = data;
				Assert.Equal(data, text.BinaryData);

				// A selection set on one view lands in the manager's CurrentPos and SecondPos, and
				// from there in the other view.
				hex.FirstSelectedChar = 3;
				hex.LastSelectedChar = 7;
				Assert.Equal(3, manager.CurrentPos);
				Assert.Equal(7, manager.SecondPos);
				Assert.Equal(3, text.FirstSelectedChar);
				Assert.Equal(7, text.LastSelectedChar);

				// A backward range set as 12 then 10 comes out ordered in the hex view, with 10
				// first and 12 last.
				text.FirstSelectedChar = 12;
				text.LastSelectedChar = 10;
				Assert.Equal(10, hex.FirstSelectedChar);
				Assert.Equal(12, hex.LastSelectedChar);

				// a drag from the offset column to below the view near the end stops at the last byte
				manager.Data = Bytes(100);
				// A 40-pixel view scrolled to position 5 shows only part of the 100 bytes. The
				// drag starts in the offset column and ends 30 pixels below the view, and the
				// selection must stop on byte 99, the last one.
				hex.Height = 40;
				hex.Refresh();
				hex.VerticalPosition = 5;
				hex.Refresh();
				UiHelper.MouseDown(hex, 3, 3);
				MouseMove(hex, 3, hex.Height + 30);
				Assert.Equal(99, manager.SecondPos);
			}
		}

		[Fact]
		public void StreamViewsHoldTheVisibleWindowAfterScrolling()
		{
			byte[] data = Bytes(4096);
			HexViewControl2 hex2 = new HexViewControl2();
			hex2.Size = new Size(600, 200);
			ProbeStreamHexView view = new ProbeStreamHexView();
			view.Size = new Size(600, 200);
			view.Location = new Point(0, 220);
			using (UiHelper.Show(hex2, view))
			{
				hex2.Stream = new MemoryStream(data);
				view.Stream = new MemoryStream(data);
				hex2.Refresh();
				view.Refresh();

				// The asserted offsets show 16 bytes per line, so position 10 starts at byte 160.
				// The bytes at 160 and 170 must already be in binary.
				hex2.VerticalPosition = 10;
				Assert.Equal(10, hex2.VerticalPosition);
				Assert.Equal(data[160], hex2.binary[160]);
				Assert.Equal(data[170], hex2.binary[170]);

				// ScrollTo sets the scroll bar directly. Position 20 puts the first visible byte
				// at 20 × 16 = 320.
				view.ScrollTo(20);
				Assert.Equal(320, view.FirstByte);
				Assert.Equal(data[320], view.Window[view[320]]);
				Assert.Equal(data[330], view.Window[view[330]]);

				// the last line of the stream is reachable and read
				view.ScrollTo(255);
				// 4096 bytes make 256 lines of 16, so 255 is the last line and byte 4095 is its
				// last byte.
				Assert.Equal(data[4095], view.Window[view[4095]]);

				// a click in the offset column selects the line shown there
				view.ScrollTo(10);
				// Position 10 puts byte 160 on the top row, so the expected selection runs from
				// 160 through 175.
				UiHelper.MouseDown(view, 3, 3);
				Assert.Equal(160, view.FirstSelected);
				Assert.Equal(175, view.LastSelected);
			}
		}

		[Fact]
		public void TextRangeControlsAddSelectCopyAndClear()
		{
			TextRangeControl text = new TextRangeControl();
			TextRangeControl2 text2 = new TextRangeControl2();
			text2.Location = new Point(0, 150);
			using (UiHelper.Show(text, text2))
			{
				// dynamic lets one loop call the same-named members on both control classes.
				// Results are cast back to concrete types for the asserts.
				foreach (dynamic control in new Control[] { text, text2 })
				{
					control.addText("hello ");
					control.addText("world", Color.Red);
					Assert.Equal(Encoding.ASCII.GetBytes("hello world"), (byte[])control.BinaryData);
					// selectRegion takes a start and a length: (6, 5) covers "world", while (8, 5)
					// would end past the 11 bytes and must throw ArgumentOutOfRangeException.
					control.selectRegion(6, 5);
					control.copyToClipboard();
					Assert.Equal("world", Clipboard.GetText());
					control.selectAll();
					Assert.Equal(0, (int)control.FirstSelectedChar);
					Assert.Equal(10, (int)control.LastSelectedChar);
					Assert.Throws<ArgumentOutOfRangeException>(() => { control.selectRegion(8, 5); });
					// clear empties the data and sets FirstSelectedChar back to -1.
					control.clear();
					Assert.Empty((byte[])control.BinaryData);
					Assert.Equal(-1, (int)control.FirstSelectedChar);
				}
			}
		}

		[Fact]
		public void TextRangeControlsPassKeysOnAndKeepPositionsInRange()
		{
			TextRangeControl text = new TextRangeControl();
			TextRangeControl2 text2 = new TextRangeControl2();
			text2.Location = new Point(0, 150);
			using (UiHelper.Show(text, text2))
			{
				// without a selection nothing is copied
				text.copyToClipboard();
				foreach (Control control in new Control[] { text, text2 })
				{
					dynamic range = control;
					// 2000 characters give more text than the control shows, so a drag above it
					// has text to select back to.
					range.addText(new string('x', 2000));
					control.Refresh();
					// only the arrows are taken; Tab goes on to the form
					Assert.False((bool)Call(control, "ProcessCmdKey", new Message(), Keys.Tab));
					// Returning true for Left means the control handled the arrow key itself.
					Assert.True((bool)Call(control, "ProcessCmdKey", new Message(), Keys.Left));

					// a drag from the text to above it ends on the first char
					UiHelper.MouseDown(control, 20, 10);
					// A y of -40 lies above the control, and the selection end must stop at char
					// 0.
					MouseMove(control, 20, -40);
					Assert.Equal(0, (int)range.LastSelectedChar);
					// The mouse-up ends the drag before the next step.
					Call(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 20, -40, 0));

					// lines shorter than the window: Left onto the previous line's last column
					range.MaxCharsInLine = 4;
					control.Refresh();
					// With 4 chars per line, char 4 starts the second line, so Left must land on
					// char 3.
					range.selectRegion(4, 1);
					Call(control, "ProcessCmdKey", new Message(), Keys.Left);
					Assert.Equal(3, (int)range.FirstSelectedChar);
					// MaxCharsInLine is set back to -1 and redrawn before the next control is
					// tested.
					range.MaxCharsInLine = -1;
					control.Refresh();
				}

				// Page Up with less than a page above goes to the top; the first column can be set
				text2.VerticalPosition = 2;
				// The key is handled in OnKeyUp. From position 2, a page up must stop at 0.
				Call(text2, "OnKeyUp", new KeyEventArgs(Keys.PageUp));
				Assert.Equal(0, text2.VerticalPosition);
				text2.HorizontalPosition = 0;

				// a window narrower than one char
				foreach (Control control in new Control[] { text, text2 })
				{
					// countingParametrs is called directly after the resize, and the test needs it
					// to return without throwing.
					control.Width = 3;
					((dynamic)control).countingParametrs();
				}
			}
		}

		[Fact]
		public void RepeaterLaysOutRowsAndReportsSelection()
		{
			Repeater repeater = new Repeater();
			repeater.Size = new Size(400, 200);
			repeater.Columns.Add(new RepeaterColumn("A", 100));
			repeater.Columns.Add(new RepeaterColumn("B", 100));
			using (UiHelper.Show(repeater))
			{
				RepeaterRow first = new RepeaterRow();
				RepeaterRow second = new RepeaterRow();
				first.Items.Add(new Label());
				second.Items.Add(new Label());
				repeater.Items.Add(first);
				repeater.Items.Add(second);
				// Adding a row sets its ParentRepeater and places it below the previous row.
				Assert.Same(repeater, first.ParentRepeater);
				Assert.True(second.Top > first.Bottom);

				SelectedRepeaterItemChangedEventArgs seen = null;
				// The handler keeps the last event args, so each assertion sees the latest change
				// with both its old and new selection.
				repeater.SelectedRepeaterItemChanged += delegate(SelectedRepeaterItemChangedEventArgs e) { seen = e; };
				first.IsSelected = true;
				Assert.Same(first, seen.NewSelection);
				Assert.Null(seen.OldSelection);
				// The label is named "cell" inside the call so UiHelper.Click can find it. A click
				// on a row's child selects that row and deselects the previous one.
				UiHelper.Click(second, second.Items[0].Name = "cell");
				Assert.Same(second, repeater.SelectedRow);
				Assert.Same(first, seen.OldSelection);
				Assert.False(first.IsSelected);

				// clearing the selection deselects the row, which can then be selected again
				repeater.SelectedRow = null;
				Assert.False(second.IsSelected);
				repeater.SelectedRow = second;
				Assert.Same(second, repeater.SelectedRow);
				// Removing the selected row also clears SelectedRow.
				repeater.Items.Remove(second);
				Assert.Null(repeater.SelectedRow);
				// a row's cleared items leave it
				first.Items.Clear();
				Assert.Empty(first.Controls);

				first.IsSelected = true;
				// Clear empties Items and disposes the removed rows, even a selected one, and
				// leaves nothing selected.
				repeater.Clear();
				Assert.Empty(repeater.Items);
				Assert.True(first.IsDisposed);
				Assert.Null(repeater.SelectedRow);

				// a new column collection is laid out: its only column takes the header's spare width
				RepeaterColumnCollection columns = new RepeaterColumnCollection();
				repeater.Columns = columns;
				RepeaterColumn column = new RepeaterColumn("C", 100);
				columns.Add(column);
				column.Width = 120;
				// The repeater is 400 pixels wide, so the 120-pixel request is widened. Only "more
				// than 120" is checked, since the exact width comes from the header layout.
				Assert.True(column.Width > 120);
			}
		}

		[Fact]
		public void TreeCheckBoxCyclesThroughItsStates()
		{
			TalnelorTreeView tree = new TalnelorTreeView();
			tree.Size = new Size(300, 200);
			TalnelorTreeNode node = new TalnelorTreeNode("node", -1, -1);
			tree.Nodes.Add(node);
			using (UiHelper.Show(tree))
			{
				// Refresh makes node.Bounds current before the click points are taken from it.
				tree.Refresh();
				Rectangle b = node.Bounds;
				// clicks in the check box region, between the offsets 16 and 32
				UiHelper.MouseDown(tree, b.X + 20, b.Y + 2);
				// Clicks cycle the box from Unchecked to Checked, then to Indeterminate, then back
				// to Unchecked.
				Assert.Equal(CheckState.Checked, node.CheckStatus);
				UiHelper.MouseDown(tree, b.X + 20, b.Y + 2);
				Assert.Equal(CheckState.Indeterminate, node.CheckStatus);
				UiHelper.MouseDown(tree, b.X + 20, b.Y + 2);
				Assert.Equal(CheckState.Unchecked, node.CheckStatus);
				// a click on the text leaves it
				UiHelper.MouseDown(tree, b.X + 40, b.Y + 2);
				Assert.Equal(CheckState.Unchecked, node.CheckStatus);
			}
		}

		[Fact]
		public void TreeRedrawsAfterACancelledExpandOrCollapseAndRaisesKeyDown()
		{
			TalnelorTreeView tree = new TalnelorTreeView();
			TalnelorTreeNode node = new TalnelorTreeNode("node", -1, -1);
			node.Nodes.Add(new TalnelorTreeNode("child", -1, -1));
			tree.Nodes.Add(node);
			using (UiHelper.Show(tree))
			{
				// update_stack is a private TreeView field read by reflection. It must be 0 after
				// each cancelled expand or collapse.
				FieldInfo updates = typeof(TreeView).GetField("update_stack", BindingFlags.NonPublic | BindingFlags.Instance);
				bool cancel = true;
				tree.BeforeExpand += delegate(object sender, TreeViewCancelEventArgs e) { e.Cancel = cancel; };
				tree.BeforeCollapse += delegate(object sender, TreeViewCancelEventArgs e) { e.Cancel = cancel; };
				// The first Expand is cancelled and must leave the node collapsed. The second runs
				// uncancelled, so the later Collapse has an expanded node to cancel on.
				node.Expand();
				Assert.False(node.IsExpanded);
				Assert.Equal(0, (int)updates.GetValue(tree));
				cancel = false;
				node.Expand();
				cancel = true;
				node.Collapse();
				Assert.True(node.IsExpanded);
				Assert.Equal(0, (int)updates.GetValue(tree));

				Keys pressed = Keys.None;
				tree.KeyDown += delegate(object sender, KeyEventArgs e) { pressed = e.KeyCode; };
				// F2 goes straight to OnKeyDown, and the tree must raise KeyDown with it.
				Call(tree, "OnKeyDown", new KeyEventArgs(Keys.F2));
				Assert.Equal(Keys.F2, pressed);
			}
		}

		[Fact]
		public void ToolPanelClosesOnItsCloseButtonUnlessCancelled()
		{
			ToolPanel panel = new ToolPanel();
			using (UiHelper.Show(panel))
			{
				bool cancel = true;
				// Closing hands its handler CancelEventArgs; while Cancel is set, the close button
				// leaves the panel visible.
				panel.Closing += delegate(System.ComponentModel.CancelEventArgs e) { e.Cancel = cancel; };
				UiHelper.Click(panel, "closeButton");
				Assert.True(panel.Visible);
				cancel = false;
				// a click focuses the button first
				UiHelper.Find(panel, "closeButton").Focus();
				UiHelper.Click(panel, "closeButton");
				Assert.False(panel.Visible);
			}
		}
	}
}
