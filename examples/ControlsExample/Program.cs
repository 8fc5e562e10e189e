/*
 * Example that reads the file named by the first argument, or a short ASCII line when there is
 * none, and shows the same bytes in several RennoVia views on one form. One HexManager is shared
 * by a hex view and a managed text range. The other views get their own stream or the byte array.
 * A repeater lists the first bytes, and a tree in a tool panel gives the size and the line count.
 */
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

namespace ControlsExample
{
	/// <summary>
	/// Shows a file (the first argument, or a few bytes of its own) in the controls of
	/// RennoVia.Controls.
	/// </summary>
	class Program
	{
		/// <summary>
		/// Windows Forms needs the main thread in a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			byte[] data = args.Length > 0 ? File.ReadAllBytes(args[0])
				: Encoding.ASCII.GetBytes("RennoVia.Controls example: hex, text, stream views.\r\n");
			// With a file, the stream view reads the file itself while the other views use the
			// bytes already read; without a file, every view draws on the same array.
			Stream stream = args.Length > 0 ? (Stream)new FileStream(args[0], FileMode.Open, FileAccess.Read)
				: new MemoryStream(data);

			Form form = new Form();
			form.Text = "RennoVia.Controls example";
			form.ClientSize = new Size(1200, 760);

			HexManager manager = new HexManager();
			HexViewControl hexView = new HexViewControl();
			hexView.Bounds = new Rectangle(0, 0, 640, 180);
			hexView.Manager = manager;
			ManagedTextRange textRange = new ManagedTextRange();
			textRange.Bounds = new Rectangle(650, 0, 540, 180);
			textRange.Manager = manager;

			HexViewControl2 hexView2 = new HexViewControl2();
			hexView2.Bounds = new Rectangle(0, 190, 640, 180);
			// This MemoryStream keeps its own position, so this view and the stream view below do
			// not move each other's read position.
			hexView2.Stream = new MemoryStream(data);
			StreamHexViewControl streamView = new StreamHexViewControl();
			streamView.Bounds = new Rectangle(0, 380, 640, 180);
			streamView.Stream = stream;

			TextRangeControl2 textRange2 = new TextRangeControl2();
			textRange2.Bounds = new Rectangle(650, 190, 540, 180);
			textRange2.BinaryData = data;

			Repeater repeater = new Repeater();
			repeater.Bounds = new Rectangle(650, 380, 540, 180);
			repeater.ItemHeight = 22;
			repeater.Columns.Add(new RepeaterColumn("Offset", 100));
			repeater.Columns.Add(new RepeaterColumn("Byte", 100));
			form.Controls.Add(repeater);
			// The repeater shows at most four rows: the offset in decimal and the byte as two hex
			// digits. For example, byte 10 at offset 0 gives "0" and "0A".
			for (int i = 0; i < Math.Min(data.Length, 4); i++)
			{
				RepeaterRow row = new RepeaterRow();
				row.Items.Add(new Label { Text = i.ToString() });
				row.Items.Add(new Label { Text = data[i].ToString("X2") });
				repeater.Items.Add(row);
			}

			ToolPanel toolPanel = new ToolPanel();
			toolPanel.HeaderCaption = "Tree";
			toolPanel.Bounds = new Rectangle(0, 570, 640, 180);
			TalnelorTreeView tree = new TalnelorTreeView();
			tree.Dock = DockStyle.Fill;
			TalnelorTreeNode root = new TalnelorTreeNode("File", -1, -1);
			root.Nodes.Add(new TalnelorTreeNode(data.Length + " bytes", -1, -1));
			// Counts 16-byte lines, rounding up: 20 bytes give (20 + 15) / 16 = 2.
			root.Nodes.Add(new TalnelorTreeNode("Lines: " + (data.Length + 15) / 16, -1, -1));
			tree.Nodes.Add(root);
			root.Expand();
			toolPanel.Controls.Add(tree);

			form.Controls.AddRange(new Control[] { hexView, textRange, hexView2, streamView, textRange2, toolPanel });
			// Data is set last, after both views hold the manager, so DataChanged is raised with
			// every view already attached.
			manager.Data = data;
			Application.Run(form);
		}
	}
}
