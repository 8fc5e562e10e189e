/*
 * Wizard page that loads the chat base chosen earlier in the parent dialogOpen and shows the
 * progress. Entering the page, or calling AutomaticLoad, reads the chat type and path from the
 * dialog. The first Next opens the base through ServicePlugin, sets the bar maximum and starts
 * Process.LoadBase, keeping the wizard on this page. The loader then reports through
 * ProgressCallback and ChatBaseLoaded, which both move onto the page's thread before touching
 * controls, and once Loaded is true the next Next closes the dialog.
 */
using System;
using System.ComponentModel;
using ChatExaminer.Business;
using ChatExaminer.ServiceAgents;
using ChatExaminer.Loader;


namespace ChatExaminer.UI.OpenWizard
{
	/// <summary>
	/// Wizard page that loads the chosen chat base and shows the progress.
	/// </summary>
	public class PageProgress : RennoVia.Controls.WizardControl.WizardPage
	{
		private System.Windows.Forms.Label lblText;
		private System.Windows.Forms.ProgressBar progressBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// To cache data between page switches
		/// </summary>
		private int ChatType;
		private string ChatBasePath;
		/// <summary>
		/// False until ChatBaseLoaded runs; Next uses it to choose between starting a load and
		/// closing the dialog. Back and Cancel reset it.
		/// </summary>
		private bool Loaded;
		/// <summary>
		/// Default constructor
		/// </summary>
		public PageProgress()
		{
			// This call is required by the GUI Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			this.lblText = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblText
			// 
			this.lblText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lblText.Location = new System.Drawing.Point(30, 24);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(350, 72);
			this.lblText.TabIndex = 0;
			this.lblText.Text = "label1";
			this.lblText.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(30, 120);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(350, 23);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 1;
			// 
			// PageProgress
			// 
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.lblText);
			this.Name = "PageProgress";
			this.Size = new System.Drawing.Size(417, 192);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Resets the page for a fresh load every time it is entered; ChatType also indexes
		/// ColumnVisible to show the plugin's name.
		/// </summary>
		public override int OnPageEnter(RennoVia.Controls.WizardControl.WizardPageCollection wp)
		{
			Loaded = false;
			progressBar.Value = 0;
			this.NextVisible = this.BackVisible = this.CancelVisible = true;
			this.NextEnabled = this.BackEnabled = this.CancelEnabled = true;
			this.NextTitle = "Load";
			// Start : Initializing Job Variables
			ChatType = (((dialogOpen)this.ParentWizard.Parent).ChatType);
			ChatBasePath = (((dialogOpen)this.ParentWizard.Parent).ChatBasePath);
			this.lblText.Text = "Preparing to load "+((dialogOpen)this.ParentWizard.Parent).Process.chatExaminer.ColumnVisible[ChatType].name + " database";
			this.SubTitle = "Preparing to read data from the chat database";
			return base.OnPageEnter (wp);
		}

		public override int OnButtonNext(System.ComponentModel.CancelEventArgs e)
		{
			if(!Loaded)
			{
				// Set before OpenChatBase, since ServicePlugin.Progress calls GuiProgress for
				// every loader report.
				ServicePlugin.GuiProgress = new ProgressEvent(ProgressCallback);
				ServicePlugin.OpenChatBase(ChatType, ChatBasePath);
				this.progressBar.Maximum = ServicePlugin.GetProgressMax(ChatType);
				// A maximum of 0 means the parser found nothing to read, so no load is started and
				// the failure state is shown.
				if(this.progressBar.Maximum > 0)
				{
					((dialogOpen)this.ParentWizard.Parent).Process.LoadBase(ChatType, ChatBasePath,new ChatExaminer.Process.LoadFinishEvent(ChatBaseLoaded));
					this.lblText.Text = "Loading ... ";
					this.NextEnabled = this.BackEnabled  = false;
				}
				else
					this.SwitchToFailure();
				// Cancelling the navigation keeps the wizard on this page while the load runs, or
				// after a failure.
				e.Cancel = true;
				return base.OnButtonNext (e);
			}
			else
			{
				((dialogOpen)this.ParentWizard.Parent).Close ();
				e.Cancel = false;
				return base.OnButtonNext (e);
			}
		}

		private void SwitchToSuccess()
		{
			this.NextVisible = this.NextEnabled = true;
			this.CancelVisible = this.BackVisible = false;
			this.lblText.Text = "The Chat Database was successfully loaded";
			this.SubTitle = "Finished reading the selected Chat Database";
			this.NextTitle = "Finish";
			this.progressBar.Value = this.progressBar.Maximum;
		}		
		private void SwitchToFailure()
		{
			this.CancelEnabled = this.BackEnabled = true;
			this.NextVisible = false;
			this.lblText.Text = "There has been an error in loading the chat database. \n Please check the messenger type and database path";
			this.SubTitle = "We finished reading data from the chat base";
			this.progressBar.Value = this.progressBar.Maximum;
		}		

		/// <summary>
		/// When called from another thread, it calls itself again on the page's thread, so controls
		/// are only changed there.
		/// </summary>
		protected void ChatBaseLoaded(bool success)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ChatExaminer.Process.LoadFinishEvent(ChatBaseLoaded), new object[] {success});
				return;
			}
			this.Loaded = true;
			if(success)
				SwitchToSuccess();
			else
				SwitchToFailure();
		}

		public override int OnButtonBack(System.ComponentModel.CancelEventArgs e)
		{
			this.Loaded = false;
			return base.OnButtonBack (e);
		}
		/// <summary>
		/// Cancel also asks Process to stop a load that is still running.
		/// </summary>
		public override void OnButtonCancel(System.ComponentModel.CancelEventArgs e)
		{
			this.Loaded = false;
			((dialogOpen)this.ParentWizard.Parent).Process.CancelBaseLoad();
		}
		/// <summary>
		/// Does the same steps as OnPageEnter followed by the first Next, for a load started
		/// without a button press. Loaded is reset first, so this always starts a load rather than
		/// closing the dialog.
		/// </summary>
		public void AutomaticLoad()
		{
			this.Loaded = false;
			progressBar.Value = 0;
			this.NextVisible = this.BackVisible = this.CancelVisible = true;
			this.NextEnabled = this.BackEnabled = this.CancelEnabled = true;
			this.NextTitle = "Load";
			// Start : Initializing Job Variables
			ChatType = (((dialogOpen)this.ParentWizard.Parent).ChatType);
			ChatBasePath = (((dialogOpen)this.ParentWizard.Parent).ChatBasePath);
			this.lblText.Text = "Preparing to load "+((dialogOpen)this.ParentWizard.Parent).Process.chatExaminer.ColumnVisible[ChatType].name + " database";
			this.SubTitle = "Preparing to read data from the chat database";
			if(!Loaded)
			{
				ServicePlugin.GuiProgress = new ProgressEvent(ProgressCallback);
				ServicePlugin.OpenChatBase(ChatType, ChatBasePath);
				this.progressBar.Maximum = ServicePlugin.GetProgressMax(ChatType);
				if(this.progressBar.Maximum > 0)
				{
					((dialogOpen)this.ParentWizard.Parent).Process.LoadBase(ChatType, ChatBasePath,new ChatExaminer.Process.LoadFinishEvent(ChatBaseLoaded));
					this.lblText.Text = "Loading ... ";
					this.NextEnabled = this.BackEnabled  = false;
				}
				else
					this.SwitchToFailure();
			}
			else
			{
				((dialogOpen)this.ParentWizard.Parent).Close ();
			}
		}

		public void ProgressCallback(Int32 Max, Int32 Curr, IntPtr Description )
		{
			// The loader reports from its own thread; the page is changed on its own thread.
			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressEvent(ProgressCallback), new object[] {Max, Curr, Description});
				return;
			}
			// Maximum is set before Value, and ServicePlugin.Progress has already capped Curr at
			// Max. A null Description shows the plain "Loading ... " text.
			this.progressBar.Maximum = Max;
			this.progressBar.Value = Curr;
			if (IntPtr.Zero != Description)
				this.lblText.Text = "Loading:" + System.Runtime.InteropServices.Marshal.PtrToStringUni(Description);
			else
				this.lblText.Text = "Loading ... ";
		}
	}
}
