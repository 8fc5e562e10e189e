/*
 * Checks that a Configuration tied to an executable path saves its window and panel sizes and
 * reads them back in a new instance, and that the splash dialog closes on its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ChatExaminer.Services;
using ChatExaminer.UI;
using Xunit;

namespace ChatExaminer.Tests
{
	public class StartTests
	{
		[Fact]
		public void ConfigurationKeepsTheWindowBetweenRuns()
		{
			// A new folder for each run, so the executable path is fresh every time.
			string folder = Path.Combine(Path.GetTempPath(), "ce-config-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string exe = Path.Combine(folder, "ChatExaminer.exe");

			// no file yet: the defaults stay
			Configuration fresh = new Configuration(exe);
			// Load gets the variable by ref, so it may swap the instance.
			Configuration.Load(ref fresh);
			Assert.Equal(new Configuration(exe).PanelLeftWidth, fresh.PanelLeftWidth);

			fresh.PanelLeftWidth = 321;
			fresh.PanelTopHeight = 250;
			fresh.MainFormWidth = 900;
			fresh.MainFormHeight = 700;
			fresh.MainFormState = FormWindowState.Maximized;
			fresh.Save();

			// A second instance, so the values can only come from what Save wrote.
			Configuration loaded = new Configuration(exe);
			Configuration.Load(ref loaded);
			Assert.Equal(321, loaded.PanelLeftWidth);
			Assert.Equal(250, loaded.PanelTopHeight);
			Assert.Equal(900, loaded.MainFormWidth);
			Assert.Equal(700, loaded.MainFormHeight);
			Assert.Equal(FormWindowState.Maximized, loaded.MainFormState);
		}

		[Fact]
		public void SplashClosesByItselfAfterItsInterval()
		{
			Splash splash = new Splash();
			splash.SplashInterval = 300;
			Stopwatch watch = Stopwatch.StartNew();
			splash.ShowDialog();
			// ShowDialog blocks until the splash closes, so 250 allows timer slack below 300, and
			// 5000 shows it did not hang.
			Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);
		}
	}
}
