/*
 * Lays the table's cells out in a DataGridView sized from ImageType, fills it from SubModels by
 * position, and on OK rebuilds SubModels from whatever the grid holds. The title and the
 * under-table text pass through two plain text boxes. Only OK writes to the model.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.PrintModelService.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CashRegisterAppPrinter
{
    /// <summary>
    /// 表格设置 for a table image (ImageType "3" + two digits of columns + two of rows, e.g.
    /// 30403 is 4 columns by 3 rows): its title (ShowTxt), the text of each cell (SubModels, X and
    /// Y being the cell's column and row) and the text printed under it (Context). Changes reach
    /// the model only on OK.
    /// </summary>
    public class EditTableModel : Form
    {
        PrintModel _printModel;

        public EditTableModel(PrintModel printModel)
        {
            InitializeComponent();
            _printModel = printModel;
            // Padding fills missing digits with zeros: ImageType 304 becomes "30400", giving 4
            // columns and max(1, 0) = 1 row.
            string type = _printModel.ImageType.ToString().PadRight(5, '0');
            int cols = Math.Max(1, int.Parse(type.Substring(1, 2)));
            int rows = Math.Max(1, int.Parse(type.Substring(3, 2)));
            for (int c = 0; c < cols; c++)
            {
                dgv_Cells.Columns.Add("c" + c, (c + 1).ToString());
            }
            // With AllowUserToAddRows off there is no blank new-row line, so Rows.Count equals
            // rows and OK walks only real cells.
            dgv_Cells.Rows.Add(rows);
            if (_printModel.SubModels != null)
            {
                foreach (var cell in _printModel.SubModels)
                {
                    // Cells outside the grid are not shown, and because OK rebuilds the list from
                    // the grid, they are dropped then; two cells at one position leave the later
                    // one's text.
                    if (cell.X >= 0 && cell.X < cols && cell.Y >= 0 && cell.Y < rows)
                    {
                        dgv_Cells.Rows[cell.Y].Cells[cell.X].Value = cell.ShowTxt;
                    }
                }
            }
            txt_Title.Text = _printModel.ShowTxt;
            txt_Context.Text = _printModel.Context;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Commits a cell still in edit mode so its typed text is read below.
            dgv_Cells.EndEdit();
            List<PrintModel> cells = new List<PrintModel>();
            for (int r = 0; r < dgv_Cells.Rows.Count; r++)
            {
                for (int c = 0; c < dgv_Cells.Columns.Count; c++)
                {
                    object value = dgv_Cells.Rows[r].Cells[c].Value;
                    // Empty or whitespace cells yield no sub-model, so clearing a cell removes it.
                    if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                    {
                        // Each cell is a new object that takes the table's FontSize; settings held
                        // by the old cell objects are not carried over.
                        cells.Add(new PrintModel { X = c, Y = r, ShowTxt = value.ToString(), Show = true, FontSize = _printModel.FontSize });
                    }
                }
            }
            _printModel.SubModels = cells;
            _printModel.ShowTxt = txt_Title.Text;
            _printModel.Context = txt_Context.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #region 窗体设计

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lab_Title = new System.Windows.Forms.Label();
            this.txt_Title = new System.Windows.Forms.TextBox();
            this.dgv_Cells = new System.Windows.Forms.DataGridView();
            this.lab_Context = new System.Windows.Forms.Label();
            this.txt_Context = new System.Windows.Forms.TextBox();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_Cells)).BeginInit();
            this.SuspendLayout();
            // 
            // lab_Title
            // 
            this.lab_Title.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.lab_Title.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Title.Location = new System.Drawing.Point(20, 15);
            this.lab_Title.Name = "lab_Title";
            this.lab_Title.Size = new System.Drawing.Size(100, 29);
            this.lab_Title.Text = Config.zh("表格标题");
            this.lab_Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txt_Title
            // 
            this.txt_Title.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.txt_Title.Location = new System.Drawing.Point(120, 15);
            this.txt_Title.Name = "txt_Title";
            this.txt_Title.Size = new System.Drawing.Size(440, 29);
            this.txt_Title.TabIndex = 0;
            // 
            // dgv_Cells
            // 
            this.dgv_Cells.AllowUserToAddRows = false;
            this.dgv_Cells.AllowUserToDeleteRows = false;
            this.dgv_Cells.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgv_Cells.BackgroundColor = System.Drawing.Color.White;
            this.dgv_Cells.Location = new System.Drawing.Point(20, 55);
            this.dgv_Cells.Name = "dgv_Cells";
            this.dgv_Cells.RowHeadersVisible = false;
            this.dgv_Cells.Size = new System.Drawing.Size(540, 220);
            this.dgv_Cells.TabIndex = 1;
            // 
            // lab_Context
            // 
            this.lab_Context.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.lab_Context.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Context.Location = new System.Drawing.Point(20, 285);
            this.lab_Context.Name = "lab_Context";
            this.lab_Context.Size = new System.Drawing.Size(100, 29);
            this.lab_Context.Text = Config.zh("表格下方文案");
            this.lab_Context.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txt_Context
            // 
            this.txt_Context.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.txt_Context.Location = new System.Drawing.Point(120, 285);
            this.txt_Context.Name = "txt_Context";
            this.txt_Context.Size = new System.Drawing.Size(440, 29);
            this.txt_Context.TabIndex = 2;
            // 
            // btn_ok
            // 
            this.btn_ok.BackColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_ok.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_ok.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_ok.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.btn_ok.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_ok.Location = new System.Drawing.Point(447, 330);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(113, 40);
            this.btn_ok.TabIndex = 3;
            this.btn_ok.Text = Config.zh("确定");
            this.btn_ok.UseVisualStyleBackColor = false;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // btn_cancel
            // 
            this.btn_cancel.BackColor = System.Drawing.Color.White;
            this.btn_cancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_cancel.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_cancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_cancel.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.btn_cancel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_cancel.Location = new System.Drawing.Point(316, 330);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(113, 40);
            this.btn_cancel.TabIndex = 4;
            this.btn_cancel.Text = Config.zh("取消");
            this.btn_cancel.UseVisualStyleBackColor = false;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // EditTableModel
            // 
            this.CancelButton = this.btn_cancel;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(580, 390);
            this.Controls.Add(this.lab_Title);
            this.Controls.Add(this.txt_Title);
            this.Controls.Add(this.dgv_Cells);
            this.Controls.Add(this.lab_Context);
            this.Controls.Add(this.txt_Context);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditTableModel";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = Config.zh("表格设置");
            ((System.ComponentModel.ISupportInitialize)(this.dgv_Cells)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lab_Title;
        private System.Windows.Forms.TextBox txt_Title;
        private System.Windows.Forms.DataGridView dgv_Cells;
        private System.Windows.Forms.Label lab_Context;
        private System.Windows.Forms.TextBox txt_Context;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Button btn_cancel;

        #endregion
    }
}
