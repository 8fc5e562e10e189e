using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ChatExaminer.Services
{
	/// <summary>
	/// Sizes of the main window and its panels, kept in an XML file beside the executable. A
	/// missing or unreadable file leaves the defaults.
	/// </summary>
	public class Configuration
	{
		private string fileName;

		public int PanelLeftWidth = 200;
		public int PanelTopHeight = 235;
		public int MainFormWidth = 800;
		public int MainFormHeight = 600;
		public FormWindowState MainFormState = FormWindowState.Normal;

		public Configuration()
		{
		}

		public Configuration(string exePath)
		{
			fileName = Path.Combine(Path.GetDirectoryName(exePath), "ChatExaminer.config.xml");
		}

		public static void Load(ref Configuration configuration)
		{
			try
			{
				if (!File.Exists(configuration.fileName))
					return;
				using (FileStream stream = new FileStream(configuration.fileName, FileMode.Open, FileAccess.Read))
				{
					Configuration loaded = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
					loaded.fileName = configuration.fileName;
					configuration = loaded;
				}
			}
			catch (Exception)
			{
			}
		}

		public void Save()
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Create))
				new XmlSerializer(typeof(Configuration)).Serialize(stream, this);
		}
	}
}
