/*
 * Builds one checkbox and one text box per sub-model when constructed, keeps them in two lists in
 * the same order as SubModels, and on OK copies them back by index. Nothing touches the model
 * until OK passes validation, so Cancel or a rejected entry leaves every sub-model as it was. The
 * marker part of ShowTxt, from the first '[' on, never appears in the dialog and is re-attached
 * from the model's current text when saving.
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
    /// 子项设置: one line per sub-item of a list row (e.g. the goods columns), to print it or not
    /// and to change the text printed before its value (the part of ShowTxt before '['). Changes
    /// reach the model only on OK.
    /// </summary>
    public class EditSubModel : Form
    {
        PrintModel _printModel;
        /// <summary>
        /// Index i of ckbs and txts belongs to SubModels[i]; the write-back relies on that list not
        /// changing size while the dialog is open.
        /// </summary>
        List<CheckBox> ckbs = new List<CheckBox>();
        List<TextBox> txts = new List<TextBox>();

        public EditSubModel(PrintModel printModel)
        {
            InitializeComponent();
            _printModel = printModel;
            lab_title.Text = Config.zh("子项设置") + " - " + _printModel.Name;
            for (int i = 0; i < _printModel.SubModels.Count; i++)
            {
                PrintModel sub = _printModel.SubModels[i];
                CheckBox ckb = new CheckBox();
                ckb.Font = new Font(Config.zh("微软雅黑"), 10.5F);
                // Rows are 36 px apart inside a 300 px auto-scroll panel, so from the ninth item
                // (y = 298) on, the list scrolls.
                ckb.Location = new Point(20, 10 + i * 36);
                ckb.Size = new Size(200, 30);
                ckb.Text = string.IsNullOrEmpty(sub.Name) ? sub.Id : sub.Name;
                ckb.Checked = sub.Show;
                TextBox txt = new TextBox();
                txt.Font = new Font(Config.zh("微软雅黑"), 10.5F);
                txt.Location = new Point(230, 10 + i * 36);
                txt.Size = new Size(210, 30);
                string showTxt = sub.ShowTxt ?? "";
                // For ShowTxt "Qty:[qty]" the box shows "Qty:"; text without '[' is shown whole,
                // and null shows as empty.
                int index = showTxt.IndexOf('[');
                txt.Text = index > -1 ? showTxt.Substring(0, index) : showTxt;
                // Locked sub-items keep their text.
                txt.Enabled = !sub.UnEdit;
                pnl_Items.Controls.Add(ckb);
                pnl_Items.Controls.Add(txt);
                ckbs.Add(ckb);
                txts.Add(txt);
            }
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < txts.Count; i++)
            {
                // All boxes are checked before any write, so one bad entry leaves the model
                // untouched.
                if (txts[i].Text.IndexOf('[') > -1 || txts[i].Text.IndexOf(']') > -1)
                {
                    MessageBox.Show(Config.zh("不能设置标记字符 ") + "\"[\"、\"]\"");
                    return;
                }
            }
            for (int i = 0; i < _printModel.SubModels.Count; i++)
            {
                PrintModel sub = _printModel.SubModels[i];
                sub.Show = ckbs[i].Checked;
                string showTxt = sub.ShowTxt ?? "";
                int index = showTxt.IndexOf('[');
                // Editing "Qty:" to "Count:" over "Qty:[qty]" saves "Count:[qty]"; disabled boxes
                // write back their unchanged prefix, and Show is saved for every item.
                sub.ShowTxt = txts[i].Text + (index > -1 ? showTxt.Substring(index) : "");
            }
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
            this.lab_title = new System.Windows.Forms.Label();
            this.pnl_Items = new System.Windows.Forms.Panel();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lab_title
            // 
            this.lab_title.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.lab_title.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_title.Location = new System.Drawing.Point(20, 10);
            this.lab_title.Name = "lab_title";
            this.lab_title.Size = new System.Drawing.Size(440, 30);
            this.lab_title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnl_Items
            // 
            this.pnl_Items.AutoScroll = true;
            this.pnl_Items.Location = new System.Drawing.Point(0, 45);
            this.pnl_Items.Name = "pnl_Items";
            this.pnl_Items.Size = new System.Drawing.Size(480, 300);
            // 
            // btn_ok
            // 
            this.btn_ok.BackColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_ok.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_ok.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_ok.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.btn_ok.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_ok.Location = new System.Drawing.Point(347, 355);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(113, 40);
            this.btn_ok.TabIndex = 1;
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
            this.btn_cancel.Location = new System.Drawing.Point(216, 355);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(113, 40);
            this.btn_cancel.TabIndex = 2;
            this.btn_cancel.Text = Config.zh("取消");
            this.btn_cancel.UseVisualStyleBackColor = false;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // EditSubModel
            // 
            this.AcceptButton = this.btn_ok;
            this.CancelButton = this.btn_cancel;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(480, 410);
            this.Controls.Add(this.lab_title);
            this.Controls.Add(this.pnl_Items);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditSubModel";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = Config.zh("子项设置");
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lab_title;
        private System.Windows.Forms.Panel pnl_Items;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Button btn_cancel;

        #endregion
    }
}
