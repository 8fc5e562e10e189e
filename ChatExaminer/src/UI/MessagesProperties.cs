/*
 * Provides a message filter panel with direction radio buttons and time radio buttons with date
 * pickers, all hosted inside a closable tool panel. Radio and picker events update the Period and
 * Direction fields and raise FilterChanged. A listener then reads FilterString, which turns those
 * fields and the picker values into a filter expression over the sent and time columns. The Period
 * setter enables only the picker or pickers that the chosen period uses. Load sets the defaults
 * and moves the group boxes into the tool panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RennoVia.Controls.WindowContainer;

namespace ChatExaminer.UI {
  public class MessagesProperties : System.Windows.Forms.UserControl {
    private ChatExaminer.UI.MessagesPeriodEnum period;
   
    /// <summary>
    /// Setting the period also re-enables the matching date pickers through RefreshControls.
    /// Assigning the field directly would leave the pickers out of step.
    /// </summary>
    public ChatExaminer.UI.MessagesPeriodEnum Period {
      set { 
        period = value;            
        RefreshControls();
      }
      get { return period; }
    }

    private System.Windows.Forms.GroupBox grpDirection;
    private System.Windows.Forms.RadioButton rbtOut;
    private System.Windows.Forms.RadioButton rbtIn;
    private System.Windows.Forms.RadioButton rbtInOut;
    private System.Windows.Forms.GroupBox grpPeriod;
    private System.Windows.Forms.DateTimePicker dtpWeek;
    private System.Windows.Forms.DateTimePicker dtpPeriodTo;
    private System.Windows.Forms.DateTimePicker dtpPeriodFrom;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.RadioButton rbtPeriod;
    private System.Windows.Forms.RadioButton rbtWeek;
    private System.Windows.Forms.DateTimePicker dtpDate;
    private System.Windows.Forms.RadioButton rbtDate;
    private System.Windows.Forms.RadioButton rbtAll;

    /// <summary>
    /// Holds the control height captured in the Load handler; it stays zero until then.
    /// </summary>
    public int VisibleHeight=0;

    private MessagesDirectionEnum direction;
    
    /// <summary>
    /// Unlike Period, setting Direction changes no control state; it only affects the next
    /// FilterString read.
    /// </summary>
    public MessagesDirectionEnum Direction {
      set { 
        direction = value;        
      }
      get { return direction; }
    }

    protected EventHandler onClose;
    
    private RennoVia.Controls.WindowContainer.ToolPanel panelMessageProperties;
    
    public EventHandler OnClose {
      set {
        onClose=value;
      }
    }


    public event EventHandler FilterChanged;
    
    public string FilterString {    
      get{
        string filter=string.Empty;
        // In+Out adds no clause. Otherwise the clause is " sent=True" for Out and " sent=False"
        // for In, because concatenating a bool uses its ToString.
        if (direction!=MessagesDirectionEnum.InOut) {
          filter=" sent="+(direction==MessagesDirectionEnum.Out);
        }

        DateTime start=DateTime.Now;
        DateTime end=DateTime.Now;
        switch (period){
          case MessagesPeriodEnum.Date:
            start=end=dtpDate.Value;
          break;
          case MessagesPeriodEnum.Week:
            start=end=dtpWeek.Value;
            // DayOfWeek counts Sunday as 0, so for a Wednesday (3) start moves three days back to
            // Sunday and end moves three days forward to Saturday.
            start=start.AddDays(-(int)start.DayOfWeek);
            end=end.AddDays(6-(int)end.DayOfWeek);
          break;
          case MessagesPeriodEnum.Period:
            start=dtpPeriodFrom.Value;
            end = dtpPeriodTo.Value;
          break;          
        }
   
        // For All, start and end are never used, so no time clause is added and only the direction
        // clause, if any, is returned.
        if (period!=MessagesPeriodEnum.All){
          // Start is cut to midnight and end is pushed to 23:59:59.999 so the range covers whole
          // days; for Date both fall on the picked day. The dates go into the string with
          // DateTime's default, culture-dependent formatting.
          start=new DateTime(start.Year,start.Month,start.Day);
          end=new DateTime(end.Year,end.Month,end.Day,23,59,59,999);
          if (filter.Length>0){
            filter+=" AND ";
          }
          filter+=" time >='"+start+ "' AND time<='"+end+"'";
        }

        return filter;
      }
    }

    public MessagesProperties(){
      InitializeComponent();     
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing && components != null ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    
    private System.ComponentModel.Container components = null;
		
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.panelMessageProperties = new RennoVia.Controls.WindowContainer.ToolPanel();
      this.grpDirection = new System.Windows.Forms.GroupBox();
      this.rbtOut = new System.Windows.Forms.RadioButton();
      this.rbtIn = new System.Windows.Forms.RadioButton();
      this.rbtInOut = new System.Windows.Forms.RadioButton();
      this.grpPeriod = new System.Windows.Forms.GroupBox();
      this.dtpWeek = new System.Windows.Forms.DateTimePicker();
      this.dtpPeriodTo = new System.Windows.Forms.DateTimePicker();
      this.dtpPeriodFrom = new System.Windows.Forms.DateTimePicker();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.rbtPeriod = new System.Windows.Forms.RadioButton();
      this.rbtWeek = new System.Windows.Forms.RadioButton();
      this.dtpDate = new System.Windows.Forms.DateTimePicker();
      this.rbtDate = new System.Windows.Forms.RadioButton();
      this.rbtAll = new System.Windows.Forms.RadioButton();
      this.grpDirection.SuspendLayout();
      this.grpPeriod.SuspendLayout();
      this.SuspendLayout();
      // 
      // panelMessageProperties
      // 
      this.panelMessageProperties.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.panelMessageProperties.CloseButtonBackColor = System.Drawing.SystemColors.Control;
      this.panelMessageProperties.CloseButtonForeColor = System.Drawing.SystemColors.Control;
      this.panelMessageProperties.CloseButtonVisible = true;
      this.panelMessageProperties.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelMessageProperties.HeaderBackColor = System.Drawing.SystemColors.Control;
      this.panelMessageProperties.HeaderCaption = "Message Filter";
      this.panelMessageProperties.HeaderForeColor = System.Drawing.SystemColors.ControlText;
      this.panelMessageProperties.Location = new System.Drawing.Point(0, 0);
      this.panelMessageProperties.Name = "panelMessageProperties";
      this.panelMessageProperties.Size = new System.Drawing.Size(534, 95);
      this.panelMessageProperties.TabIndex = 0;
      this.panelMessageProperties.Text = "toolPanel1";
      this.panelMessageProperties.Closing += new RennoVia.Controls.WindowContainer.ClosingEvent(this.onPanelClosing);
      // 
      // grpDirection
      // 
      this.grpDirection.Controls.Add(this.rbtOut);
      this.grpDirection.Controls.Add(this.rbtIn);      
      this.grpDirection.Controls.Add(this.rbtInOut);
      this.grpDirection.Location = new System.Drawing.Point(4, -2);
      this.grpDirection.Name = "grpDirection";
      this.grpDirection.Size = new System.Drawing.Size(80, 75);
      this.grpDirection.TabIndex = 6;
      this.grpDirection.TabStop = false;
      this.grpDirection.Text = "Direction";
      // 
      // rbtOut
      // 
      this.rbtOut.Location = new System.Drawing.Point(8, 56);
      this.rbtOut.Name = "rbtOut";
      this.rbtOut.Size = new System.Drawing.Size(64, 16);
      this.rbtOut.TabIndex = 2;
      this.rbtOut.Text = "Out";
      this.rbtOut.CheckedChanged += new System.EventHandler(this.onDirectionChanged);
      // 
      // rbtIn
      // 
      this.rbtIn.Location = new System.Drawing.Point(8, 36);
      this.rbtIn.Name = "rbtIn";
      this.rbtIn.Size = new System.Drawing.Size(64, 16);
      this.rbtIn.TabIndex = 1;
      this.rbtIn.Text = "In";
      this.rbtIn.CheckedChanged += new System.EventHandler(this.onDirectionChanged);
      // 
      // rbtInOut
      // 
      this.rbtInOut.Checked = true;
      this.rbtInOut.Location = new System.Drawing.Point(8, 16);
      this.rbtInOut.Name = "rbtInOut";
      this.rbtInOut.Size = new System.Drawing.Size(64, 16);
      this.rbtInOut.TabIndex = 0;
      this.rbtInOut.TabStop = true;
      this.rbtInOut.Text = "In+Out";
      this.rbtInOut.CheckedChanged += new System.EventHandler(this.onDirectionChanged);
      // 
      // grpPeriod
      // 
      this.grpPeriod.Controls.Add(this.dtpWeek);
      this.grpPeriod.Controls.Add(this.dtpPeriodTo);
      this.grpPeriod.Controls.Add(this.dtpPeriodFrom);
      this.grpPeriod.Controls.Add(this.label2);
      this.grpPeriod.Controls.Add(this.label1);
      this.grpPeriod.Controls.Add(this.rbtPeriod);
      this.grpPeriod.Controls.Add(this.rbtWeek);
      this.grpPeriod.Controls.Add(this.dtpDate);
      this.grpPeriod.Controls.Add(this.rbtDate);
      this.grpPeriod.Controls.Add(this.rbtAll);
      this.grpPeriod.Location = new System.Drawing.Point(92, -2);
      this.grpPeriod.Name = "grpPeriod";
      this.grpPeriod.Size = new System.Drawing.Size(432, 75);
      this.grpPeriod.TabIndex = 5;
      this.grpPeriod.TabStop = false;
      this.grpPeriod.Text = "Time Filter";
      // 
      // dtpWeek
      // 
      this.dtpWeek.CustomFormat = "MMM\'/\'dd\'/\'yyyy";
      this.dtpWeek.Enabled = false;
      this.dtpWeek.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
      this.dtpWeek.Location = new System.Drawing.Point(296, 16);
      this.dtpWeek.Name = "dtpWeek";
      this.dtpWeek.Size = new System.Drawing.Size(96, 20);
      this.dtpWeek.TabIndex = 15;
      this.dtpWeek.ValueChanged += new System.EventHandler(this.onDateChanged);
      // 
      // dtpPeriodTo
      // 
      this.dtpPeriodTo.CustomFormat = "MMM\'/\'dd\'/\'yyyy";
      this.dtpPeriodTo.Enabled = false;
      this.dtpPeriodTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
      this.dtpPeriodTo.Location = new System.Drawing.Point(296, 48);
      this.dtpPeriodTo.Name = "dtpPeriodTo";
      this.dtpPeriodTo.Size = new System.Drawing.Size(96, 20);
      this.dtpPeriodTo.TabIndex = 14;
      this.dtpPeriodTo.ValueChanged += new System.EventHandler(this.onDateChanged);
      // 
      // dtpPeriodFrom
      // 
      this.dtpPeriodFrom.CustomFormat = "MMM\'/\'dd\'/\'yyyy";
      this.dtpPeriodFrom.Enabled = false;
      this.dtpPeriodFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
      this.dtpPeriodFrom.Location = new System.Drawing.Point(120, 48);
      this.dtpPeriodFrom.Name = "dtpPeriodFrom";
      this.dtpPeriodFrom.Size = new System.Drawing.Size(96, 20);
      this.dtpPeriodFrom.TabIndex = 13;
      this.dtpPeriodFrom.ValueChanged += new System.EventHandler(this.onDateChanged);
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(272, 52);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(24, 16);
      this.label2.TabIndex = 12;
      this.label2.Text = "To";
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(88, 52);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(32, 16);
      this.label1.TabIndex = 11;
      this.label1.Text = "From";
      // 
      // rbtPeriod
      // 
      this.rbtPeriod.Location = new System.Drawing.Point(8, 48);
      this.rbtPeriod.Name = "rbtPeriod";
      this.rbtPeriod.Size = new System.Drawing.Size(56, 24);
      this.rbtPeriod.TabIndex = 10;
      this.rbtPeriod.Text = "Period";
      this.rbtPeriod.CheckedChanged += new System.EventHandler(this.onPeriodChanged);
      // 
      // rbtWeek
      // 
      this.rbtWeek.Location = new System.Drawing.Point(232, 16);
      this.rbtWeek.Name = "rbtWeek";
      this.rbtWeek.Size = new System.Drawing.Size(72, 24);
      this.rbtWeek.TabIndex = 8;
      this.rbtWeek.Text = "by Week";
      this.rbtWeek.CheckedChanged += new System.EventHandler(this.onPeriodChanged);
      // 
      // dtpDate
      // 
      this.dtpDate.CustomFormat = "MMM\'/\'dd\'/\'yyyy";
      this.dtpDate.Enabled = false;
      this.dtpDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
      this.dtpDate.Location = new System.Drawing.Point(120, 16);
      this.dtpDate.Name = "dtpDate";
      this.dtpDate.Size = new System.Drawing.Size(96, 20);
      this.dtpDate.TabIndex = 7;
      this.dtpDate.ValueChanged += new System.EventHandler(this.onDateChanged);
      // 
      // rbtDate
      // 
      this.rbtDate.Location = new System.Drawing.Point(56, 16);
      this.rbtDate.Name = "rbtDate";
      this.rbtDate.Size = new System.Drawing.Size(64, 24);
      this.rbtDate.TabIndex = 6;
      this.rbtDate.Text = "by Date";
      this.rbtDate.CheckedChanged += new System.EventHandler(this.onPeriodChanged);
      // 
      // rbtAll
      // 
      this.rbtAll.Checked = true;
      this.rbtAll.Location = new System.Drawing.Point(8, 16);
      this.rbtAll.Name = "rbtAll";
      this.rbtAll.Size = new System.Drawing.Size(40, 24);
      this.rbtAll.TabIndex = 5;
      this.rbtAll.TabStop = true;
      this.rbtAll.Text = "All";
      this.rbtAll.CheckedChanged += new System.EventHandler(this.onPeriodChanged);
      // 
      // MessagesProperties
      // 
      this.Controls.Add(this.panelMessageProperties);
      this.Name = "MessagesProperties";
      this.Size = new System.Drawing.Size(534, 95);
      this.Load += new System.EventHandler(this.MessagesProperties_Load);
      this.grpDirection.ResumeLayout(false);
      this.grpPeriod.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    public void RefreshControls(){
      dtpDate.Enabled=Period==MessagesPeriodEnum.Date;
      dtpWeek.Enabled=Period==MessagesPeriodEnum.Week;
      dtpPeriodFrom.Enabled=dtpPeriodTo.Enabled=Period==MessagesPeriodEnum.Period;
    }

    private void MessagesProperties_Load(object sender, System.EventArgs e) {
      VisibleHeight=Height;
      Period=MessagesPeriodEnum.All;
      Direction=MessagesDirectionEnum.InOut;
      // The group boxes are created in InitializeComponent but only added here, into the tool
      // panel, so they show under its header.
      panelMessageProperties.Controls.Add(grpDirection);
      panelMessageProperties.Controls.Add(grpPeriod);
    }

    /// <summary>
    /// CheckedChanged fires both for the radio being cleared and for the one being set, so one
    /// switch runs this twice and raises FilterChanged twice. The second run sees the final state.
    /// </summary>
    private void onPeriodChanged(object sender, System.EventArgs e) {
      Period = rbtAll.Checked   ? MessagesPeriodEnum.All:
               rbtDate.Checked ? MessagesPeriodEnum.Date :
               rbtWeek.Checked ? MessagesPeriodEnum.Week :
               MessagesPeriodEnum.Period;
      FilterChanged(this,null);
    }

    private void onDirectionChanged(object sender, System.EventArgs e) {
      Direction = rbtIn.Checked ? MessagesDirectionEnum.In :
                  rbtInOut.Checked ? MessagesDirectionEnum.InOut:
                  MessagesDirectionEnum.Out;
      FilterChanged(this,null);
    }

    private void onDateChanged(object sender, System.EventArgs e) {
      FilterChanged(this,null);
    }
    
    /// <summary>
    /// Notifies the owner through onClose, then cancels so the tool panel does not close itself;
    /// hiding or removing this control is left to the owner.
    /// </summary>
    private void onPanelClosing(System.ComponentModel.CancelEventArgs e) {
      onClose(this,new EventArgs());
      e.Cancel=true;
    }
  }
}
