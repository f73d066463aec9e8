/*
 * A fixed dialog listing each item of Request.langConfigItems by its v member, with the first item
 * preselected. OK, Enter or a double-click stores the selected item in SelectedLang and closes the
 * dialog with DialogResult.OK. With nothing selected, the click is ignored and the dialog stays
 * open.
 */
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData;
using System;
using System.Windows.Forms;

namespace CashRegisterApp.SkinFrm.Components
{
    /// <summary>
    /// 首次启动选择语言：列出程序支持的语言（Request.langConfigItems），OK 后 SelectedLang 为所选项。
    /// </summary>
    public class FrmSelectLang : Form
    {
        private ListBox lstLang;
        private Button btnOk;

        public FrmSelectLang()
        {
            InitializeComponent();
            foreach (LangConfigItem item in Request.langConfigItems)
            {
                lstLang.Items.Add(item);
            }
            if (lstLang.Items.Count > 0)
            {
                lstLang.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 选中的语言
        /// </summary>
        public LangConfigItem SelectedLang { get; private set; }

        private void btnOk_Click(object sender, EventArgs e)
        {
            SelectedLang = lstLang.SelectedItem as LangConfigItem;
            if (SelectedLang == null)
                return;
            // Setting DialogResult closes a dialog opened with ShowDialog.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lstLang = new System.Windows.Forms.ListBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstLang
            // 
            this.lstLang.DisplayMember = "v";
            this.lstLang.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 14F);
            this.lstLang.IntegralHeight = false;
            this.lstLang.Location = new System.Drawing.Point(12, 12);
            this.lstLang.Name = "lstLang";
            this.lstLang.Size = new System.Drawing.Size(296, 196);
            this.lstLang.DoubleClick += new System.EventHandler(this.btnOk_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(208, 220);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 32);
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // FrmSelectLang
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 264);
            this.Controls.Add(this.lstLang);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSelectLang";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Language";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
