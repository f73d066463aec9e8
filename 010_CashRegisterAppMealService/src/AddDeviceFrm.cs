/*
 * Shows a borderless, topmost dialog for entering a cash register IP. Enter and Esc trigger OK and
 * Cancel, which close it with the matching DialogResult, and callers read the entry through Txt.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// 添加收银机：输入收银机IP
    /// </summary>
    public class AddDeviceFrm : Form
    {
        private Label lab_title;
        private Label lab_ip;
        private TextBox txt_ip;
        private Button btn_OK;
        private Button btn_Cancel;

        /// <summary>
        /// 输入的收银机IP
        /// </summary>
        public string Txt
        {
            // Only surrounding spaces are removed. The text is not checked as an IP address here.
            get { return this.txt_ip.Text.Trim(); }
        }

        public AddDeviceFrm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lab_title = new Label();
            this.lab_ip = new Label();
            this.txt_ip = new TextBox();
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
            this.lab_title.Text = "添加收银机";
            this.lab_title.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lab_ip
            // 
            this.lab_ip.Font = new Font("黑体", 12F);
            this.lab_ip.Location = new Point(30, 75);
            this.lab_ip.Name = "lab_ip";
            this.lab_ip.Size = new Size(90, 28);
            this.lab_ip.Text = "收银机IP：";
            this.lab_ip.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txt_ip
            // 
            this.txt_ip.Font = new Font("宋体", 14F);
            this.txt_ip.Location = new Point(125, 75);
            this.txt_ip.Name = "txt_ip";
            this.txt_ip.Size = new Size(240, 29);
            this.txt_ip.TabIndex = 0;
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
            this.btn_OK.TabIndex = 1;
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
            this.btn_Cancel.TabIndex = 2;
            this.btn_Cancel.Text = "取消";
            this.btn_Cancel.UseVisualStyleBackColor = false;
            // 
            // AddDeviceFrm
            // 
            this.AcceptButton = this.btn_OK;
            this.BackColor = Color.White;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new Size(400, 200);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.txt_ip);
            this.Controls.Add(this.lab_ip);
            this.Controls.Add(this.lab_title);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "AddDeviceFrm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "AddDeviceFrm";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
