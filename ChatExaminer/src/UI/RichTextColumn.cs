/*
 * Supplies a read-only DataGrid column that shows cell values given as RTF as plain text. One
 * hidden RichTextBox, added to the grid's controls, is reused for every cell. Paint loads the
 * value into it, takes its Text and draws that with the grid font over the cell's back color.
 * Editing does nothing, and the abort, commit and focus overrides only keep the box hidden.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ChatExaminer.UI {
  public class RichTextColumn : DataGridColumnStyle {   
    private  DataGrid grid;
    /// <summary>
    /// Created hidden and read-only, and no code here makes it visible; it only converts RTF to
    /// text for Paint.
    /// </summary>
    private  RichTextBox RichText = null;         

    public RichTextColumn() {
      RichText = new RichTextBox();
      RichText.BackColor = System.Drawing.Color.Silver;
      RichText.ReadOnly = true;      
      RichText.Visible = false;
      RichText.BorderStyle = BorderStyle.None;
    }

    protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight) {
      RichText.SuspendLayout();      
      RichText.ReadOnly=true;      
      object value = GetColumnValueAtRow(source,rowNum);
      if (value==null){
        RichText.ResetText();
      } else {
        // Values that are not valid RTF make the Rtf setter throw; they are then shown as their
        // raw string.
        try{
          RichText.Rtf = value.ToString();
        }catch(Exception){
          RichText.Text = value.ToString();
        }        
      }
      
       // The row that matches the grid's current row uses the table style's selection colors, and
       // the brushes are disposed after drawing.
       Brush forecolor=new SolidBrush(grid.CurrentRowIndex==rowNum?DataGridTableStyle.SelectionForeColor:DataGridTableStyle.ForeColor);
       Brush backcolor=new SolidBrush(grid.CurrentRowIndex==rowNum?DataGridTableStyle.SelectionBackColor:DataGridTableStyle.BackColor);       
     
       g.FillRectangle(backcolor,bounds);
       g.DrawString(RichText.Text,grid.Font,forecolor,bounds);
       forecolor.Dispose();
       backcolor.Dispose();
       RichText.ResumeLayout(false);
    }

    protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum) {
      Paint(g, bounds, source, rowNum, false);
    }    

    protected override void Abort(int rowNum) {
      RichText.Visible=false;
    }

    protected override bool Commit(CurrencyManager dataSource, int rowNum) {
      RichText.Visible=false;
      return true;
    }        

    protected override void ConcedeFocus() {
      RichText.Visible=false;
    }

    /// <summary>
    /// These sizes are fixed and do not depend on the value's content.
    /// </summary>
    protected override int GetMinimumHeight() {
      return 10;            
    }

    protected override int GetPreferredHeight(Graphics g, object value) {
      return 10;
    }

    protected override Size GetPreferredSize(Graphics g, object value) {
      return new Size(10,20);
    }    

    protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible) {                    
    }

    protected override void SetDataGrid(DataGrid value) {
      grid = value;        
    }   

    /// <summary>
    /// Moves the shared RichTextBox from its old parent to the new grid, or only detaches it when
    /// grid is null. It then stores the grid for Paint's current-row check.
    /// </summary>
    protected override void SetDataGridInColumn(DataGrid grid) {
            
      if(RichText.Parent != grid) {
        if(RichText.Parent != null) {
          RichText.Parent.Controls.Remove(RichText);
        }

        if(grid != null) {
          grid.Controls.Add(RichText);              
        }
      }

      this.grid = grid;
    }    
  }
}
