using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using ChatExaminer.Process;
using ChatExaminer.UI;

namespace ChatExaminer.Tests
{
	/// <summary>
	/// The main window, shown without the open dialog that its Load starts; bases are opened
	/// through MainProcess.AddChat with a path, as from the command line, and the wizard's
	/// Finish (or Cancel, when the load fails) is pressed when it shows.
	/// </summary>
	public class ProgramFixture : IDisposable
	{
		class MainWindow : formMain
		{
			public MainWindow() : base(null)
			{
			}

			protected override void OnLoad(EventArgs e)
			{
			}
		}

		public readonly formMain Form;
		public readonly MainProcess Process;

		public ProgramFixture()
		{
			Form = new MainWindow();
			Form.Show();
			Application.DoEvents();
			Process = (MainProcess)typeof(formMain).GetField("process", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public T Field<T>(object owner, string name)
		{
			for (Type type = owner.GetType(); ; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
					return (T)field.GetValue(owner);
			}
		}

		/// <summary>
		/// Opens a base as the program does; true when the wizard reported it loaded.
		/// </summary>
		public bool Open(string path, string type)
		{
			bool loaded = false;
			Stopwatch watch = Stopwatch.StartNew();
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (!(form is dialogOpen))
						continue;
					Button next = (Button)UiHelper.Find(form, "buttonNext");
					Button cancel = (Button)UiHelper.Find(form, "buttonCancel");
					if (next.Visible && next.Enabled && next.Text == "Finish")
					{
						loaded = true;
						UiHelper.Click(form, "buttonNext");
					}
					else if ((!next.Visible && cancel.Enabled) || watch.Elapsed.TotalSeconds > 20)
						UiHelper.Click(form, "buttonCancel");
					return;
				}
			};
			timer.Start();
			Process.AddChat(path, type);
			timer.Stop();
			return loaded;
		}

		/// <summary>
		/// Lets the worker threads' Invoke calls through until the condition holds.
		/// </summary>
		public void WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition() && watch.Elapsed.TotalSeconds < 20)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Application.DoEvents();
		}

		public void Dispose()
		{
			Form.Dispose();
		}
	}
}
