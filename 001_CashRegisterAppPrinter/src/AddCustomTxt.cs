/*
 * A modal dialog whose public properties read and write its controls directly. A caller can preset
 * Txt, Pre, After and PhoneHide, call ShowDialog, and read the same properties back when the
 * result is OK. The constructor fixes which layout is visible, and PhoneHide combines the checkbox
 * state with the value last assigned.
 */
using CashRegisterApp.Common.AppConfig;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CashRegisterAppPrinter
{
    /// <summary>
    /// 自定义文案输入框. With (string) it edits one text (Txt); the string is the prompt, and an
    /// empty one asks for a custom text. With (true, phoneHide, prompt) it edits the text before
    /// (Pre) and after (After) a field marker, and when phoneHide is true it also offers hiding
    /// the middle of the phone number (PhoneHide 1 = hidden, 2 = shown).
    /// </summary>
    public class AddCustomTxt : Form
    {
        bool _isMark = false;
        bool _phoneHideShow = false;
        int _phoneHide = 0;

        public string Txt
        {
            get { return txt_Content.Text; }
            set { txt_Content.Text = value; }
        }

        public string Pre
        {
            get { return txt_Pre.Text; }
            set { txt_Pre.Text = value; }
        }

        public string After
        {
            get { return txt_After.Text; }
            set { txt_After.Text = value; }
        }

        public int PhoneHide
        {
            // When the checkbox is offered, 1 means ticked and 2 unticked; otherwise the last
            // assigned value comes back unchanged, so a 0 set in plain mode reads as 0.
            get { return _phoneHideShow ? (ckb_PhoneHide.Checked ? 1 : 2) : _phoneHide; }
            set
            {
                _phoneHide = value;
                // Only 1 ticks the box; 0 or 2 leave it clear, which reads back as 2 once the box
                // is shown.
                ckb_PhoneHide.Checked = value == 1;
            }
        }

        public AddCustomTxt(string title) : this(false, false, title)
        {
        }

        public AddCustomTxt(bool isMark, bool phoneHide, string title)
        {
            InitializeComponent();
            _isMark = isMark;
            // The phone option needs mark mode, so (false, true, title) still hides it.
            _phoneHideShow = isMark && phoneHide;
            // A non-empty title always wins; an empty one in plain mode keeps the designer's
            // default prompt.
            if (!string.IsNullOrEmpty(title))
            {
                lab_title.Text = title;
            }
            else if (isMark)
            {
                lab_title.Text = Config.zh("请输入标记前后的文案");
            }
            // txt_Content and txt_Pre share the spot (20, 55), so only one of the two layouts may
            // be visible at a time.
            txt_Content.Visible = !isMark;
            txt_Pre.Visible = isMark;
            lab_Mark.Visible = isMark;
            txt_After.Visible = isMark;
            ckb_PhoneHide.Visible = _phoneHideShow;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // ShowDialog returns this value; the form's AcceptButton and CancelButton route Enter
            // and Esc to these two handlers.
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
            this.txt_Content = new System.Windows.Forms.TextBox();
            this.txt_Pre = new System.Windows.Forms.TextBox();
            this.lab_Mark = new System.Windows.Forms.Label();
            this.txt_After = new System.Windows.Forms.TextBox();
            this.ckb_PhoneHide = new System.Windows.Forms.CheckBox();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lab_title
            // 
            this.lab_title.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.lab_title.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_title.Location = new System.Drawing.Point(20, 15);
            this.lab_title.Name = "lab_title";
            this.lab_title.Size = new System.Drawing.Size(440, 30);
            this.lab_title.Text = Config.zh("请输入自定义文案");
            this.lab_title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txt_Content
            // 
            this.txt_Content.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.txt_Content.Location = new System.Drawing.Point(20, 55);
            this.txt_Content.Multiline = true;
            this.txt_Content.Name = "txt_Content";
            this.txt_Content.Size = new System.Drawing.Size(440, 60);
            this.txt_Content.TabIndex = 0;
            // 
            // txt_Pre
            // 
            this.txt_Pre.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.txt_Pre.Location = new System.Drawing.Point(20, 55);
            this.txt_Pre.Name = "txt_Pre";
            this.txt_Pre.Size = new System.Drawing.Size(180, 29);
            this.txt_Pre.TabIndex = 1;
            // 
            // lab_Mark
            // 
            this.lab_Mark.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.lab_Mark.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Mark.Location = new System.Drawing.Point(200, 55);
            this.lab_Mark.Name = "lab_Mark";
            this.lab_Mark.Size = new System.Drawing.Size(80, 29);
            this.lab_Mark.Text = Config.zh("[字段]");
            this.lab_Mark.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txt_After
            // 
            this.txt_After.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.txt_After.Location = new System.Drawing.Point(280, 55);
            this.txt_After.Name = "txt_After";
            this.txt_After.Size = new System.Drawing.Size(180, 29);
            this.txt_After.TabIndex = 2;
            // 
            // ckb_PhoneHide
            // 
            this.ckb_PhoneHide.AutoSize = true;
            this.ckb_PhoneHide.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 10.5F);
            this.ckb_PhoneHide.Location = new System.Drawing.Point(20, 92);
            this.ckb_PhoneHide.Name = "ckb_PhoneHide";
            this.ckb_PhoneHide.TabIndex = 3;
            this.ckb_PhoneHide.Text = Config.zh("隐藏手机号中间四位");
            this.ckb_PhoneHide.UseVisualStyleBackColor = true;
            // 
            // btn_ok
            // 
            this.btn_ok.BackColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_ok.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_ok.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_ok.Font = new System.Drawing.Font(Config.zh("微软雅黑"), 12F);
            this.btn_ok.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_ok.Location = new System.Drawing.Point(347, 130);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(113, 40);
            this.btn_ok.TabIndex = 4;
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
            this.btn_cancel.Location = new System.Drawing.Point(216, 130);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(113, 40);
            this.btn_cancel.TabIndex = 5;
            this.btn_cancel.Text = Config.zh("取消");
            this.btn_cancel.UseVisualStyleBackColor = false;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // AddCustomTxt
            // 
            this.AcceptButton = this.btn_ok;
            this.CancelButton = this.btn_cancel;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(480, 190);
            this.Controls.Add(this.lab_title);
            this.Controls.Add(this.txt_Content);
            this.Controls.Add(this.txt_Pre);
            this.Controls.Add(this.lab_Mark);
            this.Controls.Add(this.txt_After);
            this.Controls.Add(this.ckb_PhoneHide);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddCustomTxt";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = Config.zh("自定义文案");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lab_title;
        private System.Windows.Forms.TextBox txt_Content;
        private System.Windows.Forms.TextBox txt_Pre;
        private System.Windows.Forms.Label lab_Mark;
        private System.Windows.Forms.TextBox txt_After;
        private System.Windows.Forms.CheckBox ckb_PhoneHide;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Button btn_cancel;

        #endregion
    }
}
