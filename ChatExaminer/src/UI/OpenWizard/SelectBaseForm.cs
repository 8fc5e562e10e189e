using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using ChatExaminer.Business;
namespace ChatExaminer.UI.OpenWizard
{
	public partial class SelectBaseForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonSearch;
		private int[] chatIndex;
		public int currentChat;
		private System.Windows.Forms.Button buttonSearchAgain;    
		public System.Windows.Forms.Label labelSelectDrive;
		private System.Windows.Forms.Label labelFoundBase;
		private PageSelectChat page;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.ListView listViewPaths;
		private SearchingProcess searchingProcess;
		public System.Windows.Forms.CheckedListBox checkedListBoxDrive;
		private System.Windows.Forms.CheckedListBox checkedListBoxBase;
		private int countBases;
		[ DllImport("search" , EntryPoint = "CallBase", CallingConvention = CallingConvention.StdCall)] 
		public static extern int CallBase(string chatBase, string path);
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SelectBaseForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// This constructor leaves page unset and fills no lists, so it supports only the
			// designer.
			this.searchingProcess = new SearchingProcess(this);
		}

		public SelectBaseForm(int count, PageSelectChat page)
		{
			// Only the length of this array is used, to count the types listed in AddingBases.
			this.chatIndex = new int[count];
			for (int i=0; i<count; i++)
			{
				this.chatIndex[i] = i;
			}
			this.page = page;
			this.countBases = count;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			//
			this.searchingProcess = new SearchingProcess(this);
			// Добавляем заголовки и ширину в таблицу в которой отображаются результаты работы приложения
			this.listViewPaths.Columns.Add("Database Name", -2, HorizontalAlignment.Left);
			this.listViewPaths.Columns.Add("Database Path", -2, HorizontalAlignment.Left);
			//
			String pth = Application.UserAppDataPath;
			// UserAppDataPath ends in the version folder. Cutting one segment gives the product
			// folder, which is deleted with everything under it.
			pth = pth.Substring(0,pth.LastIndexOf(Path.DirectorySeparatorChar));
			try
			{
				Directory.Delete(pth, true);
			}
			catch(Exception exc)
			{
				Log.Write(exc, true);
			}
			// Cut one more segment so SavesAutoSearch sits beside the deleted product folder and
			// survives the delete above.
			pth = pth.Substring(0, pth.LastIndexOf(Path.DirectorySeparatorChar));
			pth += "\\SavesAutoSearch";
			if(Directory.Exists(pth))
			{
				XmlSerializer serializer = 
					new XmlSerializer(typeof(ChatExaminer.Business.SavePaths));
				// По очерди считывем и обрабатываем файлы с базами
				for(int i=0;i<count;i++)
				{
					// The file name is the messenger type name plus ".xml", the same name
					// SerializeBase writes.
					pth = pth + "\\" + page.GetNameBase(i) + ".xml";
					FileStream fs = null;
					try
					{
						// Загружаем ранее сохраненные пути к базам
						fs = new FileStream(pth, FileMode.Open);
						ChatExaminer.Business.SavePaths deserializePaths =
							(ChatExaminer.Business.SavePaths) serializer.Deserialize(fs);
						// Добавляем базы в таблицу отоброжения результата 
						for(int l=0;l<deserializePaths.count;l++)
						{
							// Если указанные в файле пути к базам данных действительны, то 
							// добавляем их в в таблицу, иначе пропускаем такие пути, как превильные
							FileInfo file = new FileInfo(deserializePaths.arrayPaths[l]);
							// A saved location may be a file or a folder, depending on the
							// messenger type, so either one counts as existing.
							DirectoryInfo dir = new DirectoryInfo(deserializePaths.arrayPaths[l]);
							if (file.Exists || dir.Exists)
							{
								ListViewItem item = new ListViewItem(page.GetNameBase(i),0);
								item.SubItems.Add(deserializePaths.arrayPaths[l]);
								this.listViewPaths.Items.Add(item);
							}
						}
						fs.Close();
					}
					catch(Exception e)
					{
						if (fs != null)
							fs.Close();
						Log.Write(e, false);
					}
					// Trim back to the folder on every pass, including after a failed read, so the
					// next type's file is not appended to this one's path.
					pth = pth.Substring(0, pth.LastIndexOf("\\"));
				}
				// Reloaded rows are sorted by messenger name, as after a search.
				this.listViewPaths.Sorting = SortOrder.Ascending;
				this.listViewPaths.Sort();
			}
			this.AddingBases();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonSearch = new System.Windows.Forms.Button();
			this.buttonSearchAgain = new System.Windows.Forms.Button();
			this.labelSelectDrive = new System.Windows.Forms.Label();
			this.labelFoundBase = new System.Windows.Forms.Label();
			this.buttonSave = new System.Windows.Forms.Button();
			this.listViewPaths = new System.Windows.Forms.ListView();
			this.checkedListBoxDrive = new System.Windows.Forms.CheckedListBox();
			this.checkedListBoxBase = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			//
			// buttonOk
			//
			this.buttonOk.Enabled = false;
			this.buttonOk.Location = new System.Drawing.Point(320, 288);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(72, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "Ok";
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			//
			// buttonCancel
			//
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.buttonCancel.Location = new System.Drawing.Point(412, 288);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			//
			// buttonSearch
			//
			this.buttonSearch.Enabled = false;
			this.buttonSearch.Location = new System.Drawing.Point(8, 288);
			this.buttonSearch.Name = "buttonSearch";
			this.buttonSearch.Size = new System.Drawing.Size(56, 23);
			this.buttonSearch.TabIndex = 6;
			this.buttonSearch.Text = "Search";
			this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
			//
			// buttonSearchAgain
			//
			this.buttonSearchAgain.Enabled = false;
			this.buttonSearchAgain.Location = new System.Drawing.Point(80, 288);
			this.buttonSearchAgain.Name = "buttonSearchAgain";
			this.buttonSearchAgain.Size = new System.Drawing.Size(88, 23);
			this.buttonSearchAgain.TabIndex = 7;
			this.buttonSearchAgain.Text = "Search Again";
			this.buttonSearchAgain.Click += new System.EventHandler(this.buttonSearchAgain_Click);
			//
			// labelSelectDrive
			//
			this.labelSelectDrive.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelSelectDrive.Location = new System.Drawing.Point(0, 0);
			this.labelSelectDrive.Name = "labelSelectDrive";
			this.labelSelectDrive.Size = new System.Drawing.Size(490, 16);
			this.labelSelectDrive.TabIndex = 8;
			this.labelSelectDrive.Text = "Select the drive(s) to search:                           Select types of chat databases" +
				":";
			//
			// labelFoundBase
			//
			this.labelFoundBase.Location = new System.Drawing.Point(0, 128);
			this.labelFoundBase.Name = "labelFoundBase";
			this.labelFoundBase.Size = new System.Drawing.Size(450, 16);
			this.labelFoundBase.TabIndex = 9;
			this.labelFoundBase.Text = "Select databases found:";
			//
			// buttonSave
			//
			this.buttonSave.Enabled = false;
			this.buttonSave.Location = new System.Drawing.Point(184, 288);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(72, 23);
			this.buttonSave.TabIndex = 10;
			this.buttonSave.Text = "Save Paths";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			//
			// listViewPaths
			//
			this.listViewPaths.AllowColumnReorder = true;
			this.listViewPaths.FullRowSelect = true;
			this.listViewPaths.GridLines = true;
			this.listViewPaths.Location = new System.Drawing.Point(0, 144);
			this.listViewPaths.Name = "listViewPaths";
			this.listViewPaths.Size = new System.Drawing.Size(488, 136);
			this.listViewPaths.TabIndex = 0;
			this.listViewPaths.View = System.Windows.Forms.View.Details;
			this.listViewPaths.SelectedIndexChanged += new System.EventHandler(this.listViewPaths_SelectedIndexChanged);
			//
			// checkedListBoxDrive
			//
			this.checkedListBoxDrive.CheckOnClick = true;
			this.checkedListBoxDrive.Location = new System.Drawing.Point(0, 16);
			this.checkedListBoxDrive.Name = "checkedListBoxDrive";
			this.checkedListBoxDrive.Size = new System.Drawing.Size(224, 94);
			this.checkedListBoxDrive.TabIndex = 12;
			this.checkedListBoxDrive.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxDrive_ItemCheck);
			//
			// checkedListBoxBase
			//
			this.checkedListBoxBase.CheckOnClick = true;
			this.checkedListBoxBase.Location = new System.Drawing.Point(230, 16);
			this.checkedListBoxBase.Name = "checkedListBoxBase";
			this.checkedListBoxBase.Size = new System.Drawing.Size(258, 94);
			this.checkedListBoxBase.TabIndex = 13;
			this.checkedListBoxBase.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxBase_ItemCheck);
			//
			// SelectBaseForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 322);
			this.Controls.Add(this.checkedListBoxBase);
			this.Controls.Add(this.checkedListBoxDrive);
			this.Controls.Add(this.listViewPaths);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.labelFoundBase);
			this.Controls.Add(this.labelSelectDrive);
			this.Controls.Add(this.buttonSearchAgain);
			this.Controls.Add(this.buttonSearch);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "SelectBaseForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Search for database";
			this.ResumeLayout(false);

		}
		#endregion
		//
		/// <summary>
		/// Считывает имена чато-сканеров и заполняет всеми считанными именами checkBoxField
		/// </summary>
		private void AddingBases()
		{
			// Types are added in index order, so a row's index in checkedListBoxBase equals its
			// GetNameBase index. buttonOk_Click and TryOpenFiles rely on this.
			for(int i=0;i<this.chatIndex.Length;i++)
				this.checkedListBoxBase.Items.Add(page.GetNameBase(i));
			if(this.checkedListBoxBase.Items.Count != 0)
				this.checkedListBoxBase.SelectedItem = this.checkedListBoxBase.Items[0];
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Closing by Cancel leaves page untouched, so no history is chosen.
			// Under Mono only Close ends the dialog's modal loop.
			this.Close();
		}
		//
		/// <summary>
		/// Метод проверяет какие диски существуют в системе.
		/// </summary>
		public void AddDrives()
		{
			// The loop starts one character before 'a' and increments before probing, so the
			// drives probed run from "a:\" through "z:\" and the loop stops after "z:\" is
			// checked.
			string sCurFolder = "`:\\";
			while (sCurFolder!="z:\\")
			{
				char ch = sCurFolder[0];
				sCurFolder = sCurFolder.Remove(0,1);
				ch = (char)(ch + 1);
				sCurFolder = sCurFolder.Insert(0, ch.ToString());
				DirectoryInfo allDrive = new DirectoryInfo(sCurFolder);
				if(allDrive.Exists)
				{
					// Если диск в системе существует, то добавляем его в тот список, где отоброжаются возможные устройства для поиска
					this.checkedListBoxDrive.Items.Add(sCurFolder);
				}
			}
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			string resultSearch;
			// Получаем выбранный путь к базе 
			resultSearch = this.listViewPaths.SelectedItems[0].SubItems[1].Text;
			// Получаем выбранный файл
			this.page.ChatIndex = this.checkedListBoxBase.Items.IndexOf(this.listViewPaths.SelectedItems[0].SubItems[0].Text);
			// Если файл существет, то дальше автоматически работает модуль в котором отсоществляется
			// работа с картинками и последующим представлением отчета.
			this.page.SetFolderBase(resultSearch);
			//
			// Under Mono only Close ends the dialog's modal loop.
			this.Close();
		}
		// 
		/// <summary>
		/// Метод начинает поиск выбраной базы на выбраном диске.
		/// </summary>
		private void buttonSearch_Click(object sender, System.EventArgs e)
		{
			// Очищает список отоброжения результатов
			this.listViewPaths.Items.Clear();
			// Отключает кнопку "ОК"
			this.buttonOk.Enabled = false;
			// Начинает проверять диски
			this.searchingProcess.ShowCurrentFolder();
			// Results are sorted by the first column, the messenger name, so rows of one type stay
			// together.
			this.listViewPaths.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewPaths.Sort();
			// 
			if(this.listViewPaths.Items.Count==0)
			{
				MessageBox.Show(this, "No chat data bases were found", "No result");
				return;
			}
			// 
			this.buttonSearch.Enabled=false;
			this.buttonSearchAgain.Enabled=true;
			MessageBox.Show(this, "One or more chat data bases were found", "Found bases");
			this.buttonSave.Enabled = true;
		}
		//
		/// <summary>
		/// Метод поиска базы(метод рекурсивен. Путь передается посредствам параметра).
		/// </summary>
		/// <param name="folderPath">Путь к директории по которой проходит процесс поиска базы</param>
		public void TryOpenFiles(string folderPath)
		{
			this.searchingProcess.ShowFolder(folderPath);
			// Получаем объект с характеристиками директории
			DirectoryInfo dir = new DirectoryInfo (folderPath);
			// An access or path error anywhere below is logged and ends the scan of this folder
			// only; the caller carries on with its next subfolder.
			try
			{
				// Если директория существует
				if (dir.Exists)
				{
					// То получаем все, находящиеся в ней под директории и проверяем их
					DirectoryInfo[] subDirs = dir.GetDirectories();
					// Subfolders are searched before this folder's files. An exception while
					// checking files leaves the subfolder results already added.
					if (subDirs.Length!=0)
						foreach (DirectoryInfo subDir in subDirs)
						{
							this.TryOpenFiles(subDir.FullName);
						}
					// Далее все файлы директории запускаются на проверку действительно ли он является базой
					// данных определенной системы
					FileInfo[] files = dir.GetFiles();
					foreach (FileInfo f in files)
					{
						{
							for (int i=0;i<this.checkedListBoxBase.CheckedItems.Count;i++)
							{
								this.currentChat = this.checkedListBoxBase.Items.IndexOf(this.checkedListBoxBase.CheckedItems[i]);
								// The native check returns 1 when this file belongs to the given
								// messenger type.
								if(SelectBaseForm.CallBase(page.GetNameBase(this.currentChat), f.FullName)==1)
								{
									//Проверка на наличие файла в списке выбраных файлов баз
									bool notListed = true;
									if(page.GetNameBase(this.currentChat)=="ICQ v.2003b")
									{
										//В этом блоке при добавлении основоной ICQ 2003b базы отбрасывается лог файлы этой базы
										//однако, при добавлении, вначале происходит проверка существует ли в списке добавлений данная
										//директория для выбора пользователя
										string basePath = f.FullName;
										// The folder holding the file is listed, so several
										// matching files in one folder give a single row.
										basePath = basePath.Substring(0,basePath.LastIndexOf("\\"));
										for (int j=0; j<this.listViewPaths.Items.Count && notListed != false;j++)
										{
											if (((this.listViewPaths.Items[j].Text=="ICQ v.2003b")) 
												& (this.listViewPaths.Items[j].SubItems[1].Text==basePath))
											{
												notListed=false;
											}
										}
										if(notListed)
										{
											// Добавляет запись определенной базы если таковой не существует и получает информацию во вновь
											// созданные ListViewItem(результаты поиска отображаются в ListView).
											ListViewItem item = new ListViewItem(page.GetNameBase(this.currentChat),0);
											item.SubItems.Add(basePath);
											this.listViewPaths.Items.Add(item);
										}
									}
										// Аналогичный блок кода как для ICQ 2003 только для ICQ 1999 - 2003 
									else if(page.GetNameBase(this.currentChat)=="ICQ v.1999 - 2003a")
									{
										// Each type keeps its own duplicate check. A row is
										// skipped only when both the type name and the listed path
										// match.
										notListed=true;
										for (int j=0;j<this.listViewPaths.Items.Count && notListed != false;j++)
										{
											if ((this.listViewPaths.Items[j].Text=="ICQ v.1999 - 2003a" )
												&(this.listViewPaths.Items[j].SubItems[1].Text == f.FullName))
											{
												notListed=false;
											}
										}
										if(notListed)
										{
											// Добавляет запись определенной базы если таковой не существует и получает информацию во вновь
											// созданные ListViewItem(результаты поиска отображаются в ListView).
											ListViewItem item = new ListViewItem(page.GetNameBase(this.currentChat),0);
											item.SubItems.Add(f.FullName);
											this.listViewPaths.Items.Add(item);
										}
									}
										// Аналогичный блок кода как для ICQ 2003 только для Yahoo Messenger
									else if(page.GetNameBase(this.currentChat)=="Yahoo Messenger")
									{
										notListed=true;
										string basePath;
										basePath = f.FullName;
										// Four segments are removed. For example,
										// C:\A\B\C\D\E\f.dat becomes C:\A\B. A path with fewer
										// separators makes Substring throw, which the catch below
										// logs.
										basePath = basePath.Substring(0,basePath.LastIndexOf("\\")); 
											// Отделяет лишний путь в полученом пути
											basePath = basePath.Substring(0,basePath.LastIndexOf("\\")); 
											basePath = basePath.Substring(0,basePath.LastIndexOf("\\")); 
											basePath = basePath.Substring(0,basePath.LastIndexOf("\\")); 
											for (int j=0;j<this.listViewPaths.Items.Count && notListed != false;j++)
											{
												if ((this.listViewPaths.Items[j].Text=="Yahoo Messenger") 
													& (this.listViewPaths.Items[j].SubItems[1].Text == basePath))
												{
													notListed=false;
												}
											}
											if(notListed)
											{
												// Добавляет запись определенной базы если таковой не существует и получает информацию во вновь
												// созданные ListViewItem(результаты поиска отображаются в ListView).
												ListViewItem item = new ListViewItem(page.GetNameBase(this.currentChat),0);
												item.SubItems.Add(basePath);
												this.listViewPaths.Items.Add(item);
											}
		
										}
										// Аналогичный блок кода как для ICQ 2003 только для Msn Messenger 
#region Msn Messenger
									else if(page.GetNameBase(this.currentChat)=="Msn Messenger v.6.1, 6.2")
									{
										notListed=true;
										string basePath;
										basePath = f.FullName;
										basePath = basePath.Substring(0,basePath.LastIndexOf("\\"));
										basePath = basePath.Substring(0,basePath.LastIndexOf("\\"));
										for (int j=0;j<this.listViewPaths.Items.Count && notListed != false;j++)
										{
											if ((this.listViewPaths.Items[j].Text=="Msn Messenger v.6.1, 6.2") 
												& (this.listViewPaths.Items[j].SubItems[1].Text == basePath))
											{
												notListed=false;
											}
										}
										if(notListed)
										{
											// Добавляет запись определенной базы если таковой не существует и получает информацию во вновь
											// созданные ListViewItem(результаты поиска отображаются в ListView).
											ListViewItem item = new ListViewItem(page.GetNameBase(this.currentChat),0);
											item.SubItems.Add(basePath);
											this.listViewPaths.Items.Add(item);
										}
									}
#endregion
									// Аналогичный блок кода как для ICQ 2003 только для Trillian 
#region Trillian
									else if(page.GetNameBase(this.currentChat)=="Trillian")
									{
										notListed=true;
										string basePath;
										basePath = f.FullName;
										while(basePath.Substring(basePath.LastIndexOf("\\")+1, basePath.Length-basePath.LastIndexOf("\\")-1) != "logs")
										{
											basePath = basePath.Substring(0,basePath.LastIndexOf("\\"));
										}
										// Отделяет лишний путь в полученом пути
										basePath = basePath.Substring(0,basePath.LastIndexOf("\\"));
										for (int j=0;j<this.listViewPaths.Items.Count && notListed != false;j++)
										{
											if ((this.listViewPaths.Items[j].Text=="Trillian") 
												& (this.listViewPaths.Items[j].SubItems[1].Text == basePath))
											{
												notListed=false;
											}
										}
										if(notListed)
										{
											// Добавляет запись определенной базы если таковой не существует и получает информацию во вновь
											// созданные ListViewItem(результаты поиска отображаются в ListView).
											ListViewItem item = new ListViewItem(page.GetNameBase(this.currentChat),0);
											item.SubItems.Add(basePath);
											this.listViewPaths.Items.Add(item);
										}
									}
#endregion
										// Аналогичный блок кода как для ICQ 2003 только для Miranda 
#region Miranda
									else if(page.GetNameBase(this.currentChat)=="Miranda")
									{
										notListed=true;
										for (int j=0;j<this.listViewPaths.Items.Count && notListed != false;j++)
										{
											if ((this.listViewPaths.Items[j].Text=="Miranda") 
												& (this.listViewPaths.Items[j].SubItems[1].Text == f.FullName))
											{
												notListed=false;
											}
										}
										if(notListed)
										{
											// Добавляет запись определенной базы если таковой не существует и получает информацию во вновь
											// созданные ListViewItem(результаты поиска отображаются в ListView).
											ListViewItem item = new ListViewItem(page.GetNameBase(this.currentChat),0);
											item.SubItems.Add(f.FullName);
											this.listViewPaths.Items.Add(item);
										}
									}
#endregion
#region Skype
									else if(page.GetNameBase(this.currentChat)=="Skype")
									{
										notListed=true;
										string basePath = f.FullName;
										// Получение только путь без имени файла
										basePath = basePath.Substring(0,basePath.LastIndexOf(Path.DirectorySeparatorChar));
										for (int j=0; j<this.listViewPaths.Items.Count && notListed != false;j++)
										{
											if ((this.listViewPaths.Items[j].Text=="Skype") 
												& (this.listViewPaths.Items[j].SubItems[1].Text == basePath))
											{
												notListed=false;
											}
										}
										if(notListed)
										{
											// Добавляет запись определенной базы если таковой не существует и получает информацию во вновь
											// созданные ListViewItem(результаты поиска отображаются в ListView).
											ListViewItem item = new ListViewItem(page.GetNameBase(this.currentChat),0);
											item.SubItems.Add(basePath);
											this.listViewPaths.Items.Add(item);
										}
									}
#endregion
#region Hello
									else if(page.GetNameBase(this.currentChat)=="Hello")
									{
										notListed=true;
										// The path is lowercased so the "\chatlog" search ignores
										// case. The stored and compared paths are therefore
										// lowercase.
										string basePath = f.FullName.ToLower();
										// Получение только путь без имени файла
										basePath = basePath.Substring(0, basePath.LastIndexOf("\\chatlog") );
										for (int j=0; j<this.listViewPaths.Items.Count && notListed != false;j++)
										{
											if ((this.listViewPaths.Items[j].Text=="Hello") 
												& (this.listViewPaths.Items[j].SubItems[1].Text == basePath))
											{
												notListed=false;
											}
										}
										if(notListed)
										{
											// Добавляет запись определенной базы если таковой не существует и получает информацию во вновь
											// созданные ListViewItem(результаты поиска отображаются в ListView).
											ListViewItem item = new ListViewItem(page.GetNameBase(this.currentChat),0);
											item.SubItems.Add(basePath);
											this.listViewPaths.Items.Add(item);
										}
									}
#endregion
								}
							}
						}
       
					}
				}
				else
				{
					// A missing folder is skipped without logging.
					return;
				}
			}
			//
			catch (Exception ex)
			{
				Log.Write(ex, false);
			}
		}
		// 
		private void buttonSearchAgain_Click(object sender, System.EventArgs e)
		{
			// Search Again runs exactly the same search, which clears the current results first.
			this.buttonSearch_Click(sender, e);
		}
		//

		//
		private void SerializeBase(string fileName, string curentBase, int count)
		{
			SavePaths savePaths = new SavePaths();
			savePaths.count = count;
			// j counts only rows of this type, so the paths are stored at indices 0, 1, 2 and so
			// on with no gaps.
			for(int i=0,j=0;i<this.listViewPaths.Items.Count;i++)
			{
				if(this.listViewPaths.Items[i].SubItems[0].Text == curentBase)
				{
					savePaths.AddPath(this.listViewPaths.Items[i].SubItems[1].Text, j);
					j++;
				}
			}

			XmlSerializer serializer = 
				new XmlSerializer(typeof(ChatExaminer.Business.SavePaths));

			fileName = fileName+"\\"+curentBase+".xml";
			TextWriter w = new StreamWriter(fileName);
			serializer.Serialize(w, savePaths);
			w.Close();
		}

		private void listViewPaths_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listViewPaths.SelectedItems.Count!=0)
				this.buttonOk.Enabled = true;
			else
				this.buttonOk.Enabled = false;
		}

		private void checkedListBoxDrive_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// ItemCheck fires before the check state changes, so CheckedItems still holds the old
			// state. A count of 1 with CurrentValue Checked means the last ticked drive is being
			// unticked, which leaves nothing to search.
			if( (checkedListBoxDrive.CheckedItems.Count == 1) && (e.CurrentValue == CheckState.Checked))
			{
				this.buttonSearch.Enabled = false;
				this.buttonSearchAgain.Enabled = false;
			}
			else
			{
				// Once results are listed, only Search Again is enabled. Search stays for an empty
				// list.
				if(listViewPaths.Items.Count == 0)
				{
					if(checkedListBoxBase.CheckedItems.Count != 0) 
						this.buttonSearch.Enabled = true;
				}
				else
				{
					if(checkedListBoxBase.CheckedItems.Count != 0) 
						this.buttonSearchAgain.Enabled = true;
				}
			}
		}

		private void checkedListBoxBase_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// Same rule as for drives. Unticking the only ticked messenger type disables both
			// search buttons.
			if( (checkedListBoxBase.CheckedItems.Count == 1) && (e.CurrentValue == CheckState.Checked))
			{
				this.buttonSearch.Enabled = false;
				this.buttonSearchAgain.Enabled = false;
			}
			else
			{
				if(listViewPaths.Items.Count == 0)
				{
					if(checkedListBoxDrive.CheckedItems.Count != 0) 
						this.buttonSearch.Enabled = true;
				}
				else
				{
					if(checkedListBoxDrive.CheckedItems.Count != 0) 
						this.buttonSearchAgain.Enabled = true;               
				}
			}
		}
	}
}
