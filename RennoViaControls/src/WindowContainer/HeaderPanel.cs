/*
 * Draws a one-line caption bar: a label filling the width and a flat close button docked right,
 * inside a bordered panel with a 5-pixel gap below. Clicking the button runs OnClosing, which lets
 * Closing subscribers cancel through a shared CancelEventArgs and otherwise hides the bar. Enter
 * and Leave on the label and button recolour both through Focus(bool), switching between
 * active-caption and plain control colours. The ForeColor and BackColor overrides and the
 * close-button colour properties write to the same child colours that Focus(bool) overwrites on
 * each focus change.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

namespace RennoVia.Controls.WindowContainer
{
    /// <summary>
    /// Handlers get one shared CancelEventArgs; setting Cancel to true stops OnClosing from hiding
    /// the header.
    /// </summary>
    public delegate void ClosingEvent(CancelEventArgs e);

    public class HeaderPanel : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Panel containerPanel;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Label headerLabel;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private ClosingEvent closing;

        /// <summary>
        /// Explicit accessors over the private delegate closing, so that OnClosing can test it for null
        /// and invoke it directly.
        /// </summary>
        public event ClosingEvent Closing
        {
                add{this.closing += value;}
                remove{this.closing -= value;}	
        }

        public HeaderPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Runs after InitializeComponent because it hooks events on the label and button that
            // method creates.
            OwnInitialize();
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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HeaderPanel));
            this.containerPanel = new System.Windows.Forms.Panel();
            this.headerLabel = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.containerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // containerPanel
            // 
            this.containerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.containerPanel.Controls.Add(this.headerLabel);
            this.containerPanel.Controls.Add(this.closeButton);
            this.containerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.containerPanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.containerPanel.Location = new System.Drawing.Point(0, 0);
            this.containerPanel.Name = "containerPanel";
            this.containerPanel.Size = new System.Drawing.Size(216, 15);
            this.containerPanel.TabIndex = 0;
            // 
            // headerLabel
            // 
            this.headerLabel.BackColor = System.Drawing.SystemColors.Control;
            this.headerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.headerLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.headerLabel.Location = new System.Drawing.Point(0, 0);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(198, 13);
            this.headerLabel.TabIndex = 1;
            this.headerLabel.Text = "HeaderPanel";
            this.headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // closeButton
            // 
            this.closeButton.BackColor = System.Drawing.SystemColors.Control;
            this.closeButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.closeButton.ForeColor = System.Drawing.SystemColors.Control;
            this.closeButton.Image = ((System.Drawing.Image)(resources.GetObject("closeButton.Image")));
            this.closeButton.Location = new System.Drawing.Point(198, 0);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(16, 13);
            this.closeButton.TabIndex = 0;
            // 
            // HeaderPanel
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.containerPanel);
            this.DockPadding.Bottom = 5;
            this.ForeColor = System.Drawing.SystemColors.Control;
            this.Name = "HeaderPanel";
            this.Size = new System.Drawing.Size(216, 20);
            this.containerPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion		

        private void OwnInitialize()
        {
                // The bar itself is not a focus target; its children raise the Enter and Leave
                // that drive the colours.
                SetStyle(ControlStyles.Selectable, false);

                headerLabel.Enter+=new EventHandler(Control_Enter);
                headerLabel.Leave+=new EventHandler(Control_Leave);
                // A click on the label is treated like entering it, so clicking the caption
                // highlights the bar as well.
                headerLabel.Click+=new EventHandler(Control_Enter);

                closeButton.Enter+=new EventHandler(Control_Enter);
                // Both handlers run on the button's Enter in the order added: first the bar is
                // highlighted, then Button_Enter tries to move focus on with SelectNextControl,
                // wrap off, instead of leaving it on the close button.
                closeButton.Enter+=new EventHandler(Button_Enter);
                closeButton.Leave+=new EventHandler(Control_Leave);
                closeButton.Click+=new EventHandler(Button_Click);
        }

        protected void Button_Click(object sender, EventArgs e)
        {
                OnClosing();
        }

        protected void Button_Enter(object sender, EventArgs e)         
        {
            // Under Mono the selection below raises the button's Enter again before it returns;
            // that nested Enter is left alone, or the two would call each other without end.
            if (entering)
                return;
            entering = true;
            SelectNextControl(this, true, true, true, false);  
            entering = false;
        }

        private bool entering = false;

        protected void Control_Enter(object sender, EventArgs e)        
        {
            ((Control)sender).Focus();
            // Focus(true) only changes colours; the input focus comes from the sender's own Focus
            // call just before.
            Focus(true);
        }

        protected void Control_Leave(object sender, EventArgs e)
        {
            Focus(false);
        }

        /// <summary>
        /// Public and virtual, so code can close the bar directly as well as through the button.
        /// Args start with Cancel false; with no subscribers, or when none sets Cancel, Visible
        /// becomes false. All handlers share one args object, so the value left by the last handler
        /// decides.
        /// </summary>
        public virtual void OnClosing()
        {
            CancelEventArgs args = new CancelEventArgs();

            if (closing != null)
            {
                closing(args);
            }

            if (!args.Cancel)
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Overload of the parameterless Control.Focus that moves no input focus; it only swaps
        /// colours. True gives ActiveCaption backgrounds with ActiveCaptionText on the label; false
        /// restores Control and ControlText. The button's fore colour is set equal to its back
        /// colour in both states. Any colour set through ForeColor, BackColor or the CloseButton
        /// colour properties is replaced at the next call.
        /// </summary>
        public void Focus(bool Focused)
        {
            if (Focused)
            {
                headerLabel.BackColor = SystemColors.ActiveCaption;
                headerLabel.ForeColor = SystemColors.ActiveCaptionText;
                closeButton.BackColor = SystemColors.ActiveCaption;
                closeButton.ForeColor = SystemColors.ActiveCaption;
            }
            else
            {
                headerLabel.BackColor = SystemColors.Control;
                headerLabel.ForeColor = SystemColors.ControlText;
                closeButton.BackColor = SystemColors.Control;
                closeButton.ForeColor = SystemColors.Control;
            }
        }

        public string Caption
        {
            get
            {
                return headerLabel.Text;
            }
            set
            {
                headerLabel.Text = value;
            }
        }


        public bool CloseButtonVisible
        {
            get
            {
                return closeButton.Visible;
            }
            set
            {
                // Layout is suspended and then resumed with a forced pass so the Fill-docked label
                // resizes into, or gives back, the button's 16-pixel strip.
                SuspendLayout();
                closeButton.Visible = value;
                ResumeLayout(true);
            }
        }

        public Color CloseButtonForeColor
        {
            get
            {
                return closeButton.ForeColor;
            }
            set
            {
                closeButton.ForeColor = value;
            }
        }


        public Color CloseButtonBackColor
        {
            get
            {
                return closeButton.BackColor;
            }
            set
            {
                closeButton.BackColor = value;
            }
        }

        /// <summary>
        /// Hides the inherited ForeColor, and BackColor below does the same: through this type they
        /// read and write only the label, while code holding a plain Control reference reaches the
        /// base property.
        /// </summary>
        public new Color ForeColor
        {
            get
            {
                return headerLabel.ForeColor;
            }
            set
            {
                headerLabel.ForeColor = value;
            }
        }

        public new Color BackColor
        {
            get
            {
                return headerLabel.BackColor;
            }
            set
            {
                headerLabel.BackColor = value;
            }
        }

    }
}
