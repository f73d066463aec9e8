namespace CashRegisterAppMealService
{
    partial class UCDevice
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UCDevice));
            this.pnl_Back = new System.Windows.Forms.Panel();
            this.pnl_Left = new System.Windows.Forms.Panel();
            this.lab_main = new System.Windows.Forms.Label();
            this.lab_online = new System.Windows.Forms.Label();
            this.lab_Text = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pnl_Middle = new System.Windows.Forms.Panel();
            this.btn_Show = new System.Windows.Forms.Button();
            this.pnl_Right = new System.Windows.Forms.Panel();
            this.btn_Ctrl_Del = new System.Windows.Forms.Button();
            this.btn_Ctrl_Add = new System.Windows.Forms.Button();
            this.pnl_Icon = new System.Windows.Forms.Panel();
            this.pnl_sync = new System.Windows.Forms.Panel();
            this.pnl_mainip = new System.Windows.Forms.Panel();
            this.pnl_Back.SuspendLayout();
            this.pnl_Left.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnl_Middle.SuspendLayout();
            this.pnl_Right.SuspendLayout();
            this.pnl_Icon.SuspendLayout();
            this.pnl_sync.SuspendLayout();
            this.pnl_mainip.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl_Back
            // 
            this.pnl_Back.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.pnl_Back.Controls.Add(this.pnl_Left);
            this.pnl_Back.Controls.Add(this.pnl_Middle);
            this.pnl_Back.Controls.Add(this.pnl_Right);
            this.pnl_Back.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Back.Location = new System.Drawing.Point(1, 1);
            this.pnl_Back.Name = "pnl_Back";
            this.pnl_Back.Padding = new System.Windows.Forms.Padding(1);
            this.pnl_Back.Size = new System.Drawing.Size(798, 49);
            this.pnl_Back.TabIndex = 1;
            // 
            // pnl_Left
            // 
            this.pnl_Left.BackColor = System.Drawing.Color.White;
            this.pnl_Left.Controls.Add(this.pnl_mainip);
            this.pnl_Left.Controls.Add(this.pnl_sync);
            this.pnl_Left.Controls.Add(this.lab_Text);
            this.pnl_Left.Controls.Add(this.pnl_Icon);
            this.pnl_Left.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Left.Location = new System.Drawing.Point(1, 1);
            this.pnl_Left.Name = "pnl_Left";
            this.pnl_Left.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.pnl_Left.Size = new System.Drawing.Size(481, 47);
            this.pnl_Left.TabIndex = 1;
            // 
            // lab_main
            // 
            this.lab_main.BackColor = System.Drawing.Color.LightGreen;
            this.lab_main.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.lab_main.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.lab_main.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lab_main.Location = new System.Drawing.Point(3, 9);
            this.lab_main.Name = "lab_main";
            this.lab_main.Size = new System.Drawing.Size(56, 29);
            this.lab_main.TabIndex = 5;
            this.lab_main.Text = "主机";
            this.lab_main.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lab_online
            // 
            this.lab_online.BackColor = System.Drawing.Color.LightGreen;
            this.lab_online.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.lab_online.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.lab_online.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lab_online.Location = new System.Drawing.Point(3, 9);
            this.lab_online.Name = "lab_online";
            this.lab_online.Size = new System.Drawing.Size(56, 29);
            this.lab_online.TabIndex = 3;
            this.lab_online.Text = "完成";
            this.lab_online.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lab_Text
            // 
            this.lab_Text.BackColor = System.Drawing.Color.White;
            this.lab_Text.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.lab_Text.Dock = System.Windows.Forms.DockStyle.Left;
            this.lab_Text.Font = new System.Drawing.Font("微软雅黑", 13.5F);
            this.lab_Text.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lab_Text.Location = new System.Drawing.Point(60, 0);
            this.lab_Text.Name = "lab_Text";
            this.lab_Text.Size = new System.Drawing.Size(160, 47);
            this.lab_Text.TabIndex = 2;
            this.lab_Text.Text = "192.168.199.135";
            this.lab_Text.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(5, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 42);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // pnl_Middle
            // 
            this.pnl_Middle.BackColor = System.Drawing.Color.White;
            this.pnl_Middle.Controls.Add(this.btn_Show);
            this.pnl_Middle.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnl_Middle.Location = new System.Drawing.Point(482, 1);
            this.pnl_Middle.Name = "pnl_Middle";
            this.pnl_Middle.Size = new System.Drawing.Size(147, 47);
            this.pnl_Middle.TabIndex = 3;
            // 
            // btn_Show
            // 
            this.btn_Show.BackColor = System.Drawing.Color.White;
            this.btn_Show.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Show.BackgroundImage")));
            this.btn_Show.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Show.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Show.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Show.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_Show.FlatAppearance.BorderSize = 0;
            this.btn_Show.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btn_Show.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btn_Show.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Show.Font = new System.Drawing.Font("黑体", 13F);
            this.btn_Show.ForeColor = System.Drawing.Color.White;
            this.btn_Show.Location = new System.Drawing.Point(4, 4);
            this.btn_Show.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Show.Name = "btn_Show";
            this.btn_Show.Size = new System.Drawing.Size(140, 40);
            this.btn_Show.TabIndex = 17;
            this.btn_Show.Text = "设为主机";
            this.btn_Show.UseVisualStyleBackColor = false;
            this.btn_Show.Click += new System.EventHandler(this.btn_Show_Click);
            // 
            // pnl_Right
            // 
            this.pnl_Right.BackColor = System.Drawing.Color.White;
            this.pnl_Right.Controls.Add(this.btn_Ctrl_Del);
            this.pnl_Right.Controls.Add(this.btn_Ctrl_Add);
            this.pnl_Right.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnl_Right.Location = new System.Drawing.Point(629, 1);
            this.pnl_Right.Name = "pnl_Right";
            this.pnl_Right.Size = new System.Drawing.Size(168, 47);
            this.pnl_Right.TabIndex = 2;
            // 
            // btn_Ctrl_Del
            // 
            this.btn_Ctrl_Del.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Del.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Ctrl_Del.BackgroundImage")));
            this.btn_Ctrl_Del.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Ctrl_Del.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Del.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Del.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_Ctrl_Del.FlatAppearance.BorderSize = 0;
            this.btn_Ctrl_Del.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Del.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Del.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Del.Font = new System.Drawing.Font("宋体", 9.5F);
            this.btn_Ctrl_Del.ForeColor = System.Drawing.Color.White;
            this.btn_Ctrl_Del.Location = new System.Drawing.Point(85, 4);
            this.btn_Ctrl_Del.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Del.Name = "btn_Ctrl_Del";
            this.btn_Ctrl_Del.Size = new System.Drawing.Size(77, 40);
            this.btn_Ctrl_Del.TabIndex = 15;
            this.btn_Ctrl_Del.Text = "╳";
            this.btn_Ctrl_Del.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Del.Click += new System.EventHandler(this.btn_Ctrl_Del_Click);
            // 
            // btn_Ctrl_Add
            // 
            this.btn_Ctrl_Add.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Add.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Ctrl_Add.BackgroundImage")));
            this.btn_Ctrl_Add.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Ctrl_Add.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Add.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Add.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btn_Ctrl_Add.FlatAppearance.BorderSize = 0;
            this.btn_Ctrl_Add.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Add.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Add.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Add.Font = new System.Drawing.Font("宋体", 14F);
            this.btn_Ctrl_Add.ForeColor = System.Drawing.Color.White;
            this.btn_Ctrl_Add.Location = new System.Drawing.Point(3, 4);
            this.btn_Ctrl_Add.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Add.Name = "btn_Ctrl_Add";
            this.btn_Ctrl_Add.Size = new System.Drawing.Size(77, 40);
            this.btn_Ctrl_Add.TabIndex = 14;
            this.btn_Ctrl_Add.Text = "＋";
            this.btn_Ctrl_Add.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Add.Click += new System.EventHandler(this.btn_Ctrl_Add_Click);
            // 
            // pnl_Icon
            // 
            this.pnl_Icon.Controls.Add(this.pictureBox1);
            this.pnl_Icon.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnl_Icon.Location = new System.Drawing.Point(0, 0);
            this.pnl_Icon.Name = "pnl_Icon";
            this.pnl_Icon.Size = new System.Drawing.Size(60, 47);
            this.pnl_Icon.TabIndex = 6;
            // 
            // pnl_sync
            // 
            this.pnl_sync.Controls.Add(this.lab_online);
            this.pnl_sync.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnl_sync.Location = new System.Drawing.Point(220, 0);
            this.pnl_sync.Name = "pnl_sync";
            this.pnl_sync.Size = new System.Drawing.Size(62, 47);
            this.pnl_sync.TabIndex = 7;
            // 
            // pnl_mainip
            // 
            this.pnl_mainip.Controls.Add(this.lab_main);
            this.pnl_mainip.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnl_mainip.Location = new System.Drawing.Point(282, 0);
            this.pnl_mainip.Name = "pnl_mainip";
            this.pnl_mainip.Size = new System.Drawing.Size(62, 47);
            this.pnl_mainip.TabIndex = 8;
            // 
            // UCDevice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnl_Back);
            this.Name = "UCDevice";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(800, 51);
            this.pnl_Back.ResumeLayout(false);
            this.pnl_Left.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnl_Middle.ResumeLayout(false);
            this.pnl_Right.ResumeLayout(false);
            this.pnl_Icon.ResumeLayout(false);
            this.pnl_sync.ResumeLayout(false);
            this.pnl_mainip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnl_Back;
        private System.Windows.Forms.Panel pnl_Left;
        private System.Windows.Forms.Label lab_Text;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel pnl_Middle;
        private System.Windows.Forms.Button btn_Show;
        private System.Windows.Forms.Panel pnl_Right;
        private System.Windows.Forms.Button btn_Ctrl_Add;
        private System.Windows.Forms.Button btn_Ctrl_Del;
        private System.Windows.Forms.Label lab_online;
        private System.Windows.Forms.Label lab_main;
        private System.Windows.Forms.Panel pnl_mainip;
        private System.Windows.Forms.Panel pnl_sync;
        private System.Windows.Forms.Panel pnl_Icon;
    }
}
