/*
 * Shows a borderless, topmost confirm box whose message is set through Txt. OK and Cancel, also
 * bound to Enter and Esc, close it with the matching DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// 确认框：显示 Txt，确定/取消
    /// </summary>
    public class DialogFrm : Form
    {
        private Label lab_title;
        private Label lab_msg;
        private Button btn_OK;
        private Button btn_Cancel;

        /// <summary>
        /// 提示内容
        /// </summary>
        public string Txt
        {
            // Reads and writes the label directly, so setting Txt while the dialog is open updates
            // the visible message.
            get { return this.lab_msg.Text; }
            set { this.lab_msg.Text = value; }
        }

        public DialogFrm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lab_title = new Label();
            this.lab_msg = new Label();
            this.btn_OK = new Button();
            this.btn_Cancel = new Button();
            this.SuspendLayout();
            // 
            // lab_title
            // 
            this.lab_title.BackColor = Color.FromArgb(125, 125, 125);
            this.lab_title.Dock = DockStyle.Top;
            this.lab_title.Font = new Font("微软雅黑", 14F);
            this.lab_title.ForeColor = Color.White;
            this.lab_title.Name = "lab_title";
            this.lab_title.Size = new Size(400, 45);
            this.lab_title.Text = "提示";
            this.lab_title.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lab_msg
            // 
            this.lab_msg.Font = new Font("黑体", 13F);
            this.lab_msg.ForeColor = Color.FromArgb(74, 74, 74);
            this.lab_msg.Location = new Point(20, 60);
            this.lab_msg.Name = "lab_msg";
            this.lab_msg.Size = new Size(360, 60);
            this.lab_msg.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btn_OK
            // 
            this.btn_OK.BackColor = Color.FromArgb(254, 172, 24);
            this.btn_OK.DialogResult = DialogResult.OK;
            this.btn_OK.FlatAppearance.BorderSize = 0;
            this.btn_OK.FlatStyle = FlatStyle.Flat;
            this.btn_OK.Font = new Font("黑体", 13F);
            this.btn_OK.ForeColor = Color.White;
            this.btn_OK.Location = new Point(95, 135);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new Size(100, 40);
            this.btn_OK.TabIndex = 0;
            this.btn_OK.Text = "确定";
            this.btn_OK.UseVisualStyleBackColor = false;
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.BackColor = Color.FromArgb(150, 150, 150);
            this.btn_Cancel.DialogResult = DialogResult.Cancel;
            this.btn_Cancel.FlatAppearance.BorderSize = 0;
            this.btn_Cancel.FlatStyle = FlatStyle.Flat;
            this.btn_Cancel.Font = new Font("黑体", 13F);
            this.btn_Cancel.ForeColor = Color.White;
            this.btn_Cancel.Location = new Point(215, 135);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new Size(100, 40);
            this.btn_Cancel.TabIndex = 1;
            this.btn_Cancel.Text = "取消";
            this.btn_Cancel.UseVisualStyleBackColor = false;
            // 
            // DialogFrm
            // 
            this.AcceptButton = this.btn_OK;
            this.BackColor = Color.White;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new Size(400, 200);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.lab_msg);
            this.Controls.Add(this.lab_title);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "DialogFrm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "DialogFrm";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
