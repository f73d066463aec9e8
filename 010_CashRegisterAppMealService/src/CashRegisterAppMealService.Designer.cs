namespace CashRegisterAppMealService
{
    partial class CashRegisterAppMealService
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CashRegisterAppMealService));
            this.lab_title = new System.Windows.Forms.Label();
            this.btn_Log = new System.Windows.Forms.Button();
            this.btn_Device = new System.Windows.Forms.Button();
            this.lab_close = new System.Windows.Forms.Label();
            this.pnl_Device = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labKDS = new System.Windows.Forms.Label();
            this.btn_Add_Device = new System.Windows.Forms.Button();
            this.pnl_Record = new System.Windows.Forms.Panel();
            this.txt_record = new System.Windows.Forms.TextBox();
            this.time_e = new System.Windows.Forms.DateTimePicker();
            this.time_s = new System.Windows.Forms.DateTimePicker();
            this.tablelist = new System.Windows.Forms.ComboBox();
            this.btn_Record = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.timer_refresh = new System.Windows.Forms.Timer(this.components);
            this.pnl_Devices = new System.Windows.Forms.Panel();
            this.pnl_Device.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pnl_Record.SuspendLayout();
            this.SuspendLayout();
            // 
            // lab_title
            // 
            this.lab_title.BackColor = System.Drawing.Color.FromArgb(57, 57, 57);
            this.lab_title.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lab_title.Dock = System.Windows.Forms.DockStyle.Top;
            this.lab_title.Font = new System.Drawing.Font("微软雅黑", 14F);
            this.lab_title.ForeColor = System.Drawing.Color.White;
            this.lab_title.Location = new System.Drawing.Point(0, 0);
            this.lab_title.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lab_title.Name = "lab_title";
            this.lab_title.Size = new System.Drawing.Size(800, 50);
            this.lab_title.TabIndex = 1;
            this.lab_title.Text = "收银机管理程序";
            this.lab_title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btn_Log
            // 
            this.btn_Log.BackColor = System.Drawing.Color.FromArgb(125, 125, 125);
            this.btn_Log.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Log.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.btn_Log.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(67, 67, 67);
            this.btn_Log.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.btn_Log.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.btn_Log.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Log.Font = new System.Drawing.Font("黑体", 13.5F);
            this.btn_Log.ForeColor = System.Drawing.Color.White;
            this.btn_Log.Location = new System.Drawing.Point(400, 50);
            this.btn_Log.Name = "btn_Log";
            this.btn_Log.Size = new System.Drawing.Size(400, 50);
            this.btn_Log.TabIndex = 3;
            this.btn_Log.Text = "操作记录";
            this.btn_Log.UseVisualStyleBackColor = false;
            this.btn_Log.Click += new System.EventHandler(this.btn_Log_Click);
            // 
            // btn_Device
            // 
            this.btn_Device.BackColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.btn_Device.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Device.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Device.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.btn_Device.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(67, 67, 67);
            this.btn_Device.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.btn_Device.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.btn_Device.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Device.Font = new System.Drawing.Font("黑体", 13.5F);
            this.btn_Device.ForeColor = System.Drawing.Color.FromArgb(254, 172, 24);
            this.btn_Device.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btn_Device.Location = new System.Drawing.Point(0, 50);
            this.btn_Device.Name = "btn_Device";
            this.btn_Device.Size = new System.Drawing.Size(400, 50);
            this.btn_Device.TabIndex = 2;
            this.btn_Device.Text = "收银机状态";
            this.btn_Device.UseVisualStyleBackColor = false;
            this.btn_Device.Click += new System.EventHandler(this.btn_Device_Click);
            // 
            // lab_close
            // 
            this.lab_close.BackColor = System.Drawing.Color.FromArgb(57, 57, 57);
            this.lab_close.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lab_close.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lab_close.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Bold);
            this.lab_close.ForeColor = System.Drawing.Color.White;
            this.lab_close.Location = new System.Drawing.Point(761, 0);
            this.lab_close.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lab_close.Name = "lab_close";
            this.lab_close.Size = new System.Drawing.Size(38, 50);
            this.lab_close.TabIndex = 4;
            this.lab_close.Text = "╳";
            this.lab_close.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lab_close.Click += new System.EventHandler(this.lab_close_Click);
            // 
            // pnl_Device
            // 
            this.pnl_Device.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnl_Device.Controls.Add(this.panel1);
            this.pnl_Device.Controls.Add(this.btn_Add_Device);
            this.pnl_Device.Controls.Add(this.pnl_Devices);
            this.pnl_Device.Location = new System.Drawing.Point(1, 101);
            this.pnl_Device.Name = "pnl_Device";
            this.pnl_Device.Size = new System.Drawing.Size(798, 498);
            this.pnl_Device.TabIndex = 5;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.panel1.Controls.Add(this.labKDS);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 465);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(796, 31);
            this.panel1.TabIndex = 6;
            // 
            // labKDS
            // 
            this.labKDS.AutoSize = true;
            this.labKDS.Font = new System.Drawing.Font("黑体", 10.5F);
            this.labKDS.ForeColor = System.Drawing.Color.DimGray;
            this.labKDS.Location = new System.Drawing.Point(20, 9);
            this.labKDS.Name = "labKDS";
            this.labKDS.Size = new System.Drawing.Size(0, 14);
            this.labKDS.TabIndex = 5;
            // 
            // btn_Add_Device
            // 
            this.btn_Add_Device.BackColor = System.Drawing.Color.White;
            this.btn_Add_Device.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Add_Device.BackgroundImage")));
            this.btn_Add_Device.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Add_Device.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Add_Device.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_Add_Device.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_Add_Device.FlatAppearance.BorderSize = 0;
            this.btn_Add_Device.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btn_Add_Device.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btn_Add_Device.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Add_Device.Font = new System.Drawing.Font("黑体", 16.5F);
            this.btn_Add_Device.ForeColor = System.Drawing.Color.White;
            this.btn_Add_Device.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btn_Add_Device.Location = new System.Drawing.Point(302, 206);
            this.btn_Add_Device.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Add_Device.Name = "btn_Add_Device";
            this.btn_Add_Device.Size = new System.Drawing.Size(200, 51);
            this.btn_Add_Device.TabIndex = 3;
            this.btn_Add_Device.Text = "添加收银机";
            this.btn_Add_Device.UseVisualStyleBackColor = false;
            this.btn_Add_Device.Click += new System.EventHandler(this.btn_Add_Device_Click);
            // 
            // pnl_Record
            // 
            this.pnl_Record.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnl_Record.Controls.Add(this.txt_record);
            this.pnl_Record.Controls.Add(this.time_e);
            this.pnl_Record.Controls.Add(this.time_s);
            this.pnl_Record.Controls.Add(this.tablelist);
            this.pnl_Record.Controls.Add(this.btn_Record);
            this.pnl_Record.Controls.Add(this.label3);
            this.pnl_Record.Controls.Add(this.label2);
            this.pnl_Record.Controls.Add(this.label1);
            this.pnl_Record.Location = new System.Drawing.Point(1, 101);
            this.pnl_Record.Name = "pnl_Record";
            this.pnl_Record.Size = new System.Drawing.Size(798, 498);
            this.pnl_Record.TabIndex = 6;
            this.pnl_Record.Visible = false;
            // 
            // txt_record
            // 
            this.txt_record.Font = new System.Drawing.Font("微软雅黑", 11F);
            this.txt_record.Location = new System.Drawing.Point(22, 70);
            this.txt_record.Multiline = true;
            this.txt_record.Name = "txt_record";
            this.txt_record.ReadOnly = true;
            this.txt_record.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txt_record.Size = new System.Drawing.Size(752, 409);
            this.txt_record.TabIndex = 18;
            this.txt_record.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.txt_record_MouseDoubleClick);
            // 
            // time_e
            // 
            this.time_e.CalendarFont = new System.Drawing.Font("宋体", 9F);
            this.time_e.CustomFormat = "yyyy-MM-dd HH:mm";
            this.time_e.Font = new System.Drawing.Font("宋体", 12F);
            this.time_e.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.time_e.Location = new System.Drawing.Point(506, 22);
            this.time_e.Name = "time_e";
            this.time_e.Size = new System.Drawing.Size(164, 26);
            this.time_e.TabIndex = 2;
            // 
            // time_s
            // 
            this.time_s.CalendarFont = new System.Drawing.Font("宋体", 9F);
            this.time_s.CustomFormat = "yyyy-MM-dd HH:mm";
            this.time_s.Font = new System.Drawing.Font("宋体", 12F);
            this.time_s.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.time_s.Location = new System.Drawing.Point(286, 22);
            this.time_s.Name = "time_s";
            this.time_s.Size = new System.Drawing.Size(164, 26);
            this.time_s.TabIndex = 0;
            // 
            // tablelist
            // 
            this.tablelist.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tablelist.Font = new System.Drawing.Font("宋体", 13.5F);
            this.tablelist.FormattingEnabled = true;
            this.tablelist.Location = new System.Drawing.Point(65, 22);
            this.tablelist.Name = "tablelist";
            this.tablelist.Size = new System.Drawing.Size(164, 26);
            this.tablelist.TabIndex = 16;
            // 
            // btn_Record
            // 
            this.btn_Record.BackColor = System.Drawing.Color.White;
            this.btn_Record.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Record.BackgroundImage")));
            this.btn_Record.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Record.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Record.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Record.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_Record.FlatAppearance.BorderSize = 0;
            this.btn_Record.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btn_Record.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btn_Record.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Record.Font = new System.Drawing.Font("黑体", 13F);
            this.btn_Record.ForeColor = System.Drawing.Color.White;
            this.btn_Record.Location = new System.Drawing.Point(697, 15);
            this.btn_Record.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Record.Name = "btn_Record";
            this.btn_Record.Size = new System.Drawing.Size(77, 40);
            this.btn_Record.TabIndex = 15;
            this.btn_Record.Text = "查询";
            this.btn_Record.UseVisualStyleBackColor = false;
            this.btn_Record.Click += new System.EventHandler(this.btn_Record_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 12F);
            this.label3.Location = new System.Drawing.Point(19, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 16);
            this.label3.TabIndex = 17;
            this.label3.Text = "桌台：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 12F);
            this.label2.Location = new System.Drawing.Point(460, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 16);
            this.label2.TabIndex = 3;
            this.label2.Text = "结束：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 12F);
            this.label1.Location = new System.Drawing.Point(241, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "开始：";
            // 
            // timer_refresh
            // 
            this.timer_refresh.Enabled = true;
            this.timer_refresh.Interval = 5000;
            this.timer_refresh.Tick += new System.EventHandler(this.timer_refresh_Tick);
            // 
            // pnl_Devices
            // 
            this.pnl_Devices.AutoScroll = true;
            this.pnl_Devices.Location = new System.Drawing.Point(17, 21);
            this.pnl_Devices.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.pnl_Devices.Name = "pnl_Devices";
            this.pnl_Devices.Size = new System.Drawing.Size(761, 428);
            this.pnl_Devices.TabIndex = 4;
            this.pnl_Devices.Visible = false;
            // 
            // CashRegisterAppMealService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.pnl_Device);
            this.Controls.Add(this.lab_close);
            this.Controls.Add(this.btn_Log);
            this.Controls.Add(this.btn_Device);
            this.Controls.Add(this.lab_title);
            this.Controls.Add(this.pnl_Record);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CashRegisterAppMealService";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "CashRegisterAppMealService";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.VisibleChanged += new System.EventHandler(this.CashRegisterAppMealService_VisibleChanged);
            this.pnl_Device.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pnl_Record.ResumeLayout(false);
            this.pnl_Record.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lab_title;
        private System.Windows.Forms.Button btn_Log;
        private System.Windows.Forms.Button btn_Device;
        private System.Windows.Forms.Label lab_close;
        private System.Windows.Forms.Panel pnl_Device;
        private System.Windows.Forms.Panel pnl_Record;
        private System.Windows.Forms.Button btn_Add_Device;
        private System.Windows.Forms.Timer timer_refresh;
        private System.Windows.Forms.DateTimePicker time_s;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker time_e;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox tablelist;
        private System.Windows.Forms.Button btn_Record;
        private System.Windows.Forms.TextBox txt_record;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labKDS;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel pnl_Devices;
    }
}
