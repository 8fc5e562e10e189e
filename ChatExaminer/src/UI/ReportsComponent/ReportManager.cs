/*
 * Holds the report settings shared by the wizard pages: scheme, mode, item type and target path.
 * It raises an event whenever scheme, mode or target is assigned, even to the same value. Proceed
 * runs Report on a new thread at below-normal priority. That thread maps the mode to a string,
 * calls MainProcess.Exporting, and then raises Reported. Set process before calling Proceed; Abort
 * acts on the thread started by the latest Proceed.
 */
using System.Windows.Forms;
using System.Threading;
using ChatExaminer.Process;

namespace ChatExaminer.UI.ReportsComponent
{
    public class ReportManager
    {
        private ReportScheme _scheme;
        private ReportMode _mode;
        private string _type;
        private string _target;
        private Thread _report;
        /// <summary>
        /// Must be assigned by the caller, because Report calls Exporting on it directly.
        /// </summary>
        public MainProcess process;

        #region Constructor
        public  ReportManager()
		{
			_scheme = ReportScheme.Undefined;
			_mode = ReportMode.Undefined;
			_target = "";
			_type = null;
			_report = null;
		}
		#endregion
		#region Properties
		
		public string SelectedType
		{
			
			get{ return _type;}
			set{ _type = value;}
		}
		public ReportMode Mode
		{
			
			get{ return _mode;}
			set 
			{ 
				// The event fires on every assignment, not only when the value changes; ModePage
				// relies on this to refresh its Next button.
				_mode = value;
				OnModeChanged(_mode);
			}
		}

		protected virtual void OnModeChanged(ReportMode Mode)
		{
			if(ModeChanged != null)
			{
				ModeChanged(this, Mode);
			}
		}

		public ReportScheme Scheme
		{
			get{ return _scheme;}
			set
			{ 
				_scheme = value;
				OnSchemeChanged(_scheme);
			}
		}

		protected virtual void OnSchemeChanged(ReportScheme Scheme)
		{
			if(SelectedSchemeChanged != null)
			{
				SelectedSchemeChanged(this, Scheme);
			}
		}

		public string Target
		{
			get{ return _target;}
			set
			{
				_target = value;
				OnTargetChanged(_target);
			}
		}

		protected virtual void OnTargetChanged(string Target)
		{
			if(TargetChanged != null)
			{
				TargetChanged(this, Target);
			}
		}
		#endregion
		#region Events
		public event ModeChangedEventHandler ModeChanged;
		public event SelSchemeChangedEventHandler SelectedSchemeChanged;
		public event TargetChangedEventHandler  TargetChanged;
		public event ReportedEventHandler       Reported;
		#endregion

		#region Methods
		public void Proceed()
		{
			// Each call creates a new thread and replaces the reference, so Abort only reaches the
			// most recent one.
			_report = new Thread(new ThreadStart(Report));
			_report.Priority = ThreadPriority.BelowNormal;
			_report.Start();						
		}

		public void Abort()
		{
			_report.Abort();
		}

		public void Report()
		{
            string mode;

            // Any mode other than All or Selected, including Undefined, is passed on as
            // "BookMarks".
            if (_mode == ReportMode.All)
            {
                mode = "All";
            }
            else
            {
                if (_mode == ReportMode.Selected)
                {
                    mode = "Selected";
                }
                else
                {
                    mode = "BookMarks";
                }
            }

			// Runs on the report thread, so the export does not block the wizard's UI thread.
			process.Exporting(_target, _type, mode);
			
			// Raised on the report thread, so subscribers that touch controls must marshal back to
			// the UI thread, as ProcessPage does with BeginInvoke.
			Reported(this);
		}
		#endregion
    }
}
