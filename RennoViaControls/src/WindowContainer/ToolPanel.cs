/*
 * Builds a titled container: a HeaderPanel docked at the top and an auto-scrolling panel filling
 * the rest, into which every other control added to the ToolPanel is moved. Focus events from the
 * panel, the header, the content panel and, through ControlAdded, controls nested below them feed
 * Control_Enter and Control_Leave, which switch the header's active colours. The header's close
 * button reaches Closing_Event, which first runs this panel's own Closing subscribers, then hides
 * the whole ToolPanel unless one cancels, and always keeps the header from hiding itself.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RennoVia.Controls.WindowContainer
{
	public class ToolPanel : System.Windows.Forms.ScrollableControl
	{
		private HeaderPanel headerPanel1;
		private System.Windows.Forms.Panel mainPanel1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        private ClosingEvent closing;

        public event ClosingEvent Closing
        {
                add{this.closing += value;}
                remove{this.closing -= value;}	
        }

		public ToolPanel()
		{

            // Both panels must exist before the Controls.Add calls below, because OnControlAdded
            // compares each added control against these fields.
            headerPanel1 = new HeaderPanel();
            mainPanel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();

            //
            // HeaderPanel1
            //
            this.headerPanel1.Name = "HeaderPanel";
            this.headerPanel1.Dock = DockStyle.Top;
            this.headerPanel1.TabStop = false;

            this.mainPanel1.Name = "MainPanel";
            this.mainPanel1.Dock = DockStyle.Fill;
            this.mainPanel1.TabStop = false;
            this.mainPanel1.AutoScroll = true;

            // The Fill panel goes in before the Top header; WinForms docks in reverse order of
            // addition, so the header takes its strip first and the content panel fills what is
            // left. Both adds pass through OnControlAdded, which hooks their events.
            this.Controls.Add(this.mainPanel1);
            this.Controls.Add(this.headerPanel1);  

            this.Name = "ToolPanel";
            this.Size = new System.Drawing.Size(168, 296);

            this.ResumeLayout(true);

            // Hooked directly rather than through SetChildControlEvents, since the ToolPanel is
            // not a child of itself; GotFocus and LostFocus are used here while children use Enter
            // and Leave.
            this.GotFocus+=new EventHandler(Control_Enter);
            this.LostFocus+=new EventHandler(Control_Leave);
            this.Click+=new EventHandler(Control_Enter);

            headerPanel1.GotFocus+=new EventHandler(Control_Enter);
            headerPanel1.LostFocus+=new EventHandler(Control_Leave);
            headerPanel1.Click+=new EventHandler(Control_Enter);

            mainPanel1.GotFocus+=new EventHandler(Control_Enter);
            mainPanel1.LostFocus+=new EventHandler(Control_Leave);
            mainPanel1.Click+=new EventHandler(Control_Enter);

            // Routes the header's close request through this panel so its own Closing subscribers
            // decide first.
            headerPanel1.Closing+=new ClosingEvent(Closing_Event);

            // Starts in the inactive colours until something inside gets focus.
            headerPanel1.Focus(false);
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

        /// <summary>
        /// Example: a subscriber sets Cancel to true, so Visible stays true; with no subscriber
        /// Cancel is false and the ToolPanel hides. Cancel is then forced to true before returning,
        /// so HeaderPanel.OnClosing never hides the header itself, leaving it in place if the panel
        /// is shown again. Last, the parent is asked to move focus to its next control, wrapping at
        /// the end, to take focus out of the hidden panel.
        /// </summary>
        protected void Closing_Event(CancelEventArgs e)
        {
            if (closing != null)
            {
                closing(e);
            }

            Visible = e.Cancel;

            e.Cancel = true;

            if (Parent!=null)
                Parent.SelectNextControl(Parent, true, true, true, true);  
        }

        protected void Control_Enter(object sender, EventArgs e)
        {
            // Under Mono the selection below raises Enter again before it returns; that nested
            // Enter is left alone, or the two would call each other without end.
            if (entering)
                return;
            entering = true;
            headerPanel1.Focus(true);
            // With content present, focus is handed on with SelectNextControl, no wrap, rather
            // than left on the sender; an empty content panel just focuses the sender itself.
            if (mainPanel1.Controls.Count>0)
                ((Control)sender).SelectNextControl(this, true, true, true, false);  
            else
                ((Control)sender).Focus();
            entering = false;
        }

        private bool entering = false;

        /// <summary>
        /// Every hooked control losing focus returns the header to its inactive colours.
        /// </summary>
        protected void Control_Leave(object sender, EventArgs e)
        {
            headerPanel1.Focus(false);
        }

        /// <summary>
        /// Only the two internal panels reach the base handler. Any other control is reparented
        /// into mainPanel1, which takes it out of this panel's Controls and hooks it through
        /// mainPanel1's ControlAdded.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            if ((e.Control!=headerPanel1) && (e.Control!=mainPanel1))
                mainPanel1.Controls.Add(e.Control);
            else
            {
                SetChildControlEvents(e.Control);
                base.OnControlAdded(e);
            }
        }

        /// <summary>
        /// Hooks one control; ControlAdded is included so anything later added inside it is hooked
        /// too, via Control_ControlAdded, to any depth. Controls that already had children when
        /// added get only their own events hooked.
        /// </summary>
        protected void SetChildControlEvents(Control control)
        {
            control.ControlAdded+=new ControlEventHandler(Control_ControlAdded);
            control.Enter+=new EventHandler(Control_Enter);
            control.Leave+=new EventHandler(Control_Leave);
            control.Click+=new EventHandler(Control_Enter);
        }

        protected void Control_ControlAdded(object sender, ControlEventArgs e)
        {
            SetChildControlEvents(e.Control);
        }

        /// <summary>
        /// This and the following properties forward to the header or content panel and keep no
        /// state of their own.
        /// </summary>
        public string HeaderCaption
        {
            get
            {
                return headerPanel1.Caption;
            }
            set
            {
                headerPanel1.Caption = value;
            }
        }

        public Color HeaderForeColor
        {
            get
            {
                return headerPanel1.ForeColor;
            }
            set
            {
                headerPanel1.ForeColor = value;
            }
        }

        public Color HeaderBackColor
        {
            get
            {
                return headerPanel1.BackColor;
            }
            set
            {
                headerPanel1.BackColor = value;
            }
        }

        public bool CloseButtonVisible
        {
            get
            {
                return headerPanel1.CloseButtonVisible;
            }
            set
            {
                headerPanel1.CloseButtonVisible = value;
            }
        }

        /// <summary>
        /// The border is drawn on the content panel, so the header stays outside it.
        /// </summary>
        public BorderStyle  BorderStyle
        {
            get
            {
                return mainPanel1.BorderStyle;
            }
            set
            {
                mainPanel1.BorderStyle = value;
            }
        }

        public Color CloseButtonForeColor
        {
            get
            {
                return headerPanel1.CloseButtonForeColor;
            }
            set
            {
                headerPanel1.CloseButtonForeColor = value;
            }
        }

        public Color CloseButtonBackColor
        {
            get
            {
                return headerPanel1.CloseButtonBackColor;
            }
            set
            {
                headerPanel1.CloseButtonBackColor = value;
            }
        }
	}
}
