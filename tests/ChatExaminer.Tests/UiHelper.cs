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

		public static void Click(Control root, string name)
		{
			Control c = Find(root, name);
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(c, new object[] { EventArgs.Empty });
		}
	}
}
