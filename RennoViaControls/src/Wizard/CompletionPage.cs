/*
 * Provides a wizard page with a watermark strip docked down its left side. The page stores its own
 * next and back page numbers, starting at -1, plus an integer SymbolicName and a WizardControl
 * reference, none of which it reads itself. Each On* method raises the matching event with this
 * page as sender; OnNext and OnBack then copy NextPage or BackPage out through their ref
 * parameter, after the handlers have run.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace RennoVia.Controls.Wizard
{
    /// <summary>
    /// The property grid selects VisibleWizardPage first when this page is selected in the
    /// designer.
    /// </summary>
    [DefaultProperty("VisibleWizardPage")]
    public class CompletionPage : System.Windows.Forms.UserControl, IWizardPage
    {
        #region Private vars
        private int nextPage = -1;
        private int backPage = -1;
        /// <summary>
        /// Only stored and returned; nothing in this class calls into it.
        /// </summary>
        private WizardControl wizard;
        private Watermark watermark;
        private int symbolicName;
        #endregion

        #region Ctor
        public CompletionPage()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        public event EventHandler EnterPage;
        public event EventHandler LeavePage;
        public event EventHandler Cancel;
        public event EventHandler Next;
        public event EventHandler Back;
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.watermark = new RennoVia.Controls.Wizard.Watermark();
            this.SuspendLayout();
            // 
            // watermark
            // 
            this.watermark.BackColor = System.Drawing.SystemColors.Control;
            this.watermark.Dock = System.Windows.Forms.DockStyle.Left;
            this.watermark.Image = null;
            this.watermark.Location = new System.Drawing.Point(0, 0);
            this.watermark.Name = "watermark";
            this.watermark.Size = new System.Drawing.Size(164, 314);
            this.watermark.Symbol = null;
            this.watermark.TabIndex = 0;
            // 
            // CompletionPage
            // 
            this.Controls.Add(this.watermark);
            this.Name = "CompletionPage";
            this.Size = new System.Drawing.Size(490, 314);
            this.ResumeLayout(false);

        }
        #endregion	

        #region Properties
        public int NextPage
        {
            get 
            {
                return nextPage;
            }
            set
            {
                nextPage = value;
            }
        }

        public int BackPage
        {
            get 
            {
                return backPage;
            }
            set
            {
                backPage = value;
            }
        }

        public int SymbolicName
        {
            get 
            {
                return symbolicName;
            }
            set
            {
                symbolicName = value;
            }
        }

        /// <summary>
        /// Plain wrapper over Control.Visible.
        /// </summary>
        public bool VisibleWizardPage
        {
            get
            {
                return Visible;
            }
            set
            {
                Visible = value;
            }
        }		

        public WizardControl Wizard
        {
            get
            {
                return wizard;
            }
            set
            {
                wizard = value;
            }
        }

        /// <summary>
        /// This and the next two properties forward to the child watermark and hold no copy.
        /// </summary>
        public Image WatermarkSymbol
        {
            get
            {
                return watermark.Symbol;
            }
            set
            {
                watermark.Symbol = value;
            }
        }

        public Image WatermarkImage
        {
            get
            {
                return watermark.Image;
            }
            set
            {
                watermark.Image = value;
            }
        }

        public PictureBoxSizeMode WatermarkImageSizeMode
        {
            get
            {
                return watermark.ImageSizeMode;
            }
            set
            {
                watermark.ImageSizeMode = value;
            }
        }
        #endregion

        #region Virtual methods
        public virtual void OnEnterPage(EventArgs args)
        {
            if (EnterPage != null)
                EnterPage(this, args);
        }

        public virtual void OnLeavePage(EventArgs args)
        {
            if (LeavePage != null)
                LeavePage(this, args);
        }

        /// <summary>
        /// The handlers run before nextPage is read, so a Next subscriber can change the result by
        /// setting NextPage: with NextPage 2 and a handler that sets it to 4, pageNext comes back
        /// 4. Whatever the caller passed in is overwritten, -1 included.
        /// </summary>
        public virtual void OnNext(EventArgs args, ref int pageNext)
        {
            if (Next != null)
                Next(this, args);

            pageNext = nextPage;
        }

        /// <summary>
        /// Same order as OnNext: Back handlers first, then backPage is written out.
        /// </summary>
        public virtual void OnBack(EventArgs args, ref int pageBack)
        {
            if (Back != null)
                Back(this, args);

            pageBack = backPage;
        }

        /// <summary>
        /// Plain EventArgs carry no cancel flag, so subscribers can react but have no way here to
        /// stop the cancel.
        /// </summary>
        public virtual void OnCancel(EventArgs args)
        {
            if (Cancel != null)
                Cancel(this, args);
        }
        #endregion
   }
}
