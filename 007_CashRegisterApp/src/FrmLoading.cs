/*
 * A borderless top-most splash form showing skin\def.jpg above a progress bar with range 0-1000.
 * ProgressValue and Exit can be called from any thread. The value is clamped and drawn through
 * BeginInvoke once the handle exists, and Exit posts Close the same way. An Exit that arrives
 * before OnShown only sets exitPending, and OnShown then posts Close, so an early Exit still
 * closes the form. shown and exitPending are changed only under exitLock.
 */
using CashRegisterApp.Common.AppConfig;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CashRegisterApp.SkinFrm.Components
{
    /// <summary>
    /// 启动加载窗体：启动图（skin\def.jpg）和加载进度。MainFrm 在线程池线程上 ShowDialog，
    /// 进度和关闭都交给本窗体自己的线程执行。
    /// </summary>
    public class FrmLoading : Form
    {
        private PictureBox picLoading;
        private ProgressBar progressBar;
        private int progressValue;
        // Exit 先于 ShowDialog 到达时记下，窗体显示后立即关闭
        private bool shown;
        private bool exitPending;
        private readonly object exitLock = new object();

        public FrmLoading()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 加载进度，0-1000
        /// </summary>
        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                // Example: 1500 is stored as 1000 and -3 as 0, matching progressBar.Maximum.
                progressValue = Math.Max(0, Math.Min(1000, value));
                // Before the handle exists only the field is set, and OnShown draws it later.
                if (!IsHandleCreated)
                    return;
                try
                {
                    if (InvokeRequired)
                        BeginInvoke(new Action(ShowProgress));
                    else
                        ShowProgress();
                }
                catch (InvalidOperationException)
                {
                    // 窗体已关闭
                }
            }
        }

        /// <summary>
        /// 关闭加载窗体（任意线程）
        /// </summary>
        public void Exit()
        {
            lock (exitLock)
            {
                if (!shown)
                {
                    exitPending = true;
                    return;
                }
            }
            try
            {
                BeginInvoke(new Action(Close));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void ShowProgress()
        {
            progressBar.Value = progressValue;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            ShowProgress();
            lock (exitLock)
            {
                shown = true;
                if (exitPending)
                {
                    exitPending = false;
                    // Close is posted rather than called, so the form finishes its OnShown
                    // handling first.
                    BeginInvoke(new Action(Close));
                }
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            lock (exitLock)
            {
                // After closing, shown is false again, so a later Exit is recorded as pending
                // instead of posting to a closed form.
                shown = false;
            }
            base.OnFormClosed(e);
        }

        private void InitializeComponent()
        {
            this.picLoading = new System.Windows.Forms.PictureBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.picLoading)).BeginInit();
            this.SuspendLayout();
            // 
            // picLoading
            // 
            this.picLoading.BackColor = System.Drawing.Color.White;
            this.picLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picLoading.Name = "picLoading";
            this.picLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLoading.TabStop = false;
            string defImage = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin"), "def.jpg");
            if (File.Exists(defImage))
            {
                // 读入内存，不占用文件（下次启动 UpdateLoadingImage 会覆盖它）
                this.picLoading.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(defImage)));
            }
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar.Maximum = 1000;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(600, 8);
            // 
            // FrmLoading
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(600, 360);
            this.Controls.Add(this.picLoading);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmLoading";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = RenriTecConfig.zh("正在加载");
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.picLoading)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
