using System;
using System.Reflection;
using System.Windows.Forms;

namespace ChatExaminer.Tests
{
	/// <summary>
	/// Finds a child control by name and clicks it as a user would.
	/// </summary>
	static class UiHelper
	{
		public static Control Find(Control root, string name)
		{
			Control[] found = root.Controls.Find(name, true);
			if (found.Length == 0)
				throw new InvalidOperationException("no control " + name);
			return found[0];
		}

		/// <summary>
		/// Shows the controls on a form, so that they have handles, sizes and real visibility.
		/// </summary>
		public static Form Show(params Control[] controls)
		{
			Form form = new Form();
			form.ClientSize = new System.Drawing.Size(700, 500);
			form.Controls.AddRange(controls);
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static void MouseDown(Control control, int x, int y)
		{
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}

		public static void Click(Control root, string name)
		{
			Control c = Find(root, name);
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(c, new object[] { EventArgs.Empty });
		}
	}
}
