using System;
using System.Drawing;
using System.IO;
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
		static byte[] Bytes(int count)
		{
			byte[] data = new byte[count];
			for (int i = 0; i < count; i++)
				data[i] = (byte)(i % 251);
			return data;
		}

		class ProbeStreamHexView : StreamHexViewControl
		{
			public byte[] Window { get { return buffer; } }
			public int FirstByte { get { return firstVisibleByte; } }
			public void ScrollTo(int line) { vScrollBar.Value = line; }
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
				manager.Data = data;
				Assert.Equal(data, text.BinaryData);

				hex.FirstSelectedChar = 3;
				hex.LastSelectedChar = 7;
				Assert.Equal(3, manager.CurrentPos);
				Assert.Equal(7, manager.SecondPos);
				Assert.Equal(3, text.FirstSelectedChar);
				Assert.Equal(7, text.LastSelectedChar);

				text.FirstSelectedChar = 12;
				text.LastSelectedChar = 10;
				Assert.Equal(10, hex.FirstSelectedChar);
				Assert.Equal(12, hex.LastSelectedChar);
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

				hex2.VerticalPosition = 10;
				Assert.Equal(10, hex2.VerticalPosition);
				Assert.Equal(data[160], hex2.binary[160]);
				Assert.Equal(data[170], hex2.binary[170]);

				view.ScrollTo(20);
				Assert.Equal(320, view.FirstByte);
				Assert.Equal(data[320], view.Window[view[320]]);
				Assert.Equal(data[330], view.Window[view[330]]);

				// the last line of the stream is reachable and read
				view.ScrollTo(255);
				Assert.Equal(data[4095], view.Window[view[4095]]);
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
				foreach (dynamic control in new Control[] { text, text2 })
				{
					control.addText("hello ");
					control.addText("world", Color.Red);
					Assert.Equal(Encoding.ASCII.GetBytes("hello world"), (byte[])control.BinaryData);
					control.selectRegion(6, 5);
					control.copyToClipboard();
					Assert.Equal("world", Clipboard.GetText());
					control.selectAll();
					Assert.Equal(0, (int)control.FirstSelectedChar);
					Assert.Equal(10, (int)control.LastSelectedChar);
					Assert.Throws<ArgumentOutOfRangeException>(() => { control.selectRegion(8, 5); });
					control.clear();
					Assert.Empty((byte[])control.BinaryData);
					Assert.Equal(-1, (int)control.FirstSelectedChar);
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
				Assert.Same(repeater, first.ParentRepeater);
				Assert.True(second.Top > first.Bottom);

				SelectedRepeaterItemChangedEventArgs seen = null;
				repeater.SelectedRepeaterItemChanged += delegate(SelectedRepeaterItemChangedEventArgs e) { seen = e; };
				first.IsSelected = true;
				Assert.Same(first, seen.NewSelection);
				Assert.Null(seen.OldSelection);
				UiHelper.Click(second, second.Items[0].Name = "cell");
				Assert.Same(second, repeater.SelectedRow);
				Assert.Same(first, seen.OldSelection);
				Assert.False(first.IsSelected);

				repeater.Clear();
				Assert.Empty(repeater.Items);
				Assert.True(first.IsDisposed);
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
				tree.Refresh();
				Rectangle b = node.Bounds;
				// clicks in the check box region, between the offsets 16 and 32
				UiHelper.MouseDown(tree, b.X + 20, b.Y + 2);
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
		public void ToolPanelClosesOnItsCloseButtonUnlessCancelled()
		{
			ToolPanel panel = new ToolPanel();
			using (UiHelper.Show(panel))
			{
				bool cancel = true;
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
