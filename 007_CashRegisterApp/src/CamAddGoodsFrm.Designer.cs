namespace CashRegisterApp
{
    using CashRegisterApp.Common.AppConfig;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    partial class CamAddGoodsFrm
    {
        private IContainer components = null;
        private Label lblTitle;
        private PictureBox previewPanel;
        private Panel panelBottom;
        private Button btnConfirm;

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
            lblTitle = new Label();
            previewPanel = new PictureBox();
            panelBottom = new Panel();
            btnConfirm = new Button();

            ((ISupportInitialize)(previewPanel)).BeginInit();
            panelBottom.SuspendLayout();
            SuspendLayout();

            // lblTitle
            lblTitle.BackColor = SystemColors.Window;
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Font = new Font(RenriTecConfig.zh("微软雅黑"), 14F, FontStyle.Bold);
            lblTitle.Location = new Point(0, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(500, 40);
            lblTitle.TabIndex = 0;
            lblTitle.Text = RenriTecConfig.zh("智能识别");
            lblTitle.TextAlign = ContentAlignment.MiddleCenter;

            // previewPanel
            previewPanel.BackColor = Color.Black;
            previewPanel.Dock = DockStyle.Fill;
            previewPanel.Location = new Point(0, 40);
            previewPanel.Name = "previewPanel";
            previewPanel.Size = new Size(500, 360);
            previewPanel.TabIndex = 1;
            previewPanel.TabStop = false;

            // panelBottom
            panelBottom.BackColor = SystemColors.Window;
            panelBottom.Controls.Add(btnConfirm);
            panelBottom.Dock = DockStyle.Bottom;
            panelBottom.Location = new Point(0, 400);
            panelBottom.Name = "panelBottom";
            panelBottom.Size = new Size(500, 60);
            panelBottom.TabIndex = 2;

            // btnConfirm — 水平垂直居中
            btnConfirm.Anchor = AnchorStyles.None;
            btnConfirm.Font = new Font(RenriTecConfig.zh("微软雅黑"), 10F);
            btnConfirm.Location = new Point(200, 10);
            btnConfirm.Name = "btnConfirm";
            btnConfirm.Size = new Size(100, 40);
            btnConfirm.TabIndex = 0;
            btnConfirm.Text = RenriTecConfig.zh("识别");
            btnConfirm.UseVisualStyleBackColor = true;
            btnConfirm.Click += BtnConfirm_Click;

            // Form
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new Size(500, 460);
            Controls.Add(previewPanel);
            Controls.Add(lblTitle);
            Controls.Add(panelBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CamAddGoodsFrm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = RenriTecConfig.zh("智能识别");
            FormClosing += CamAddGoodsFrm_FormClosing;

            ((ISupportInitialize)(previewPanel)).EndInit();
            panelBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
