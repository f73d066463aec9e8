/*
 * Shows the update notes in a read-only box. The upgrade button, which Enter also presses, returns
 * OK and the skip button returns Cancel. For update type "02" the skip button and title-bar box
 * are hidden, and any close is refused until DialogResult is OK.
 */
using CashRegisterApp.Common.AppConfig;
using System.Windows.Forms;

namespace CashRegisterApp.SkinFrm.Components
{
    /// <summary>
    /// 升级提示：OK 立即升级，Cancel 跳过此版本。升级类型 "02" 为强制升级，只能升级。
    /// </summary>
    public class FrmUpdate : Form
    {
        private TextBox txtRemark;
        private Button btnOk;
        private Button btnCancel;
        private readonly bool forced;

        public FrmUpdate(string remark, string updateType)
        {
            InitializeComponent();
            txtRemark.Text = remark;
            forced = "02".Equals(updateType);
            if (forced)
            {
                btnCancel.Visible = false;
                ControlBox = false;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // 强制升级不能关闭窗口跳过
            if (forced && DialogResult != DialogResult.OK)
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        private void InitializeComponent()
        {
            this.txtRemark = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtRemark
            // 
            this.txtRemark.Location = new System.Drawing.Point(12, 12);
            this.txtRemark.Multiline = true;
            this.txtRemark.Name = "txtRemark";
            this.txtRemark.ReadOnly = true;
            this.txtRemark.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtRemark.Size = new System.Drawing.Size(416, 200);
            this.txtRemark.TabStop = false;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(328, 224);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 32);
            this.btnOk.Text = RenriTecConfig.zh("立即升级");
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(216, 224);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.Text = RenriTecConfig.zh("跳过此版本");
            // 
            // FrmUpdate
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(440, 268);
            this.Controls.Add(this.txtRemark);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUpdate";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = RenriTecConfig.zh("发现新版本");
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
