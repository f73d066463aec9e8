/*
 * A dialog for picking a video device and dragging a rectangle on its live preview. On save, the
 * device index and the rectangle (as JSON, in frame pixels) are stored through
 * FoodAiHelper.setItem under SelectCamera and CameraPosion. On load both are read back, falling
 * back to device 0 and the default rectangle. In mode 0 a running SDK is closed to free the
 * camera. Frames arrive on the capture thread, get the rectangle drawn in red, and are posted to
 * the UI thread. On close the camera stops, and in mode 0 FoodAiHelper.Init runs again if the SDK
 * had been running or a save happened.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.ThirdPackage;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CashRegisterApp
{
    /// <summary>
    /// 识别摄像头设置：选择摄像头（SelectCamera），在画面上拖出识别区域（CameraPosion，画面像素坐标）。
    /// mode 0 食物AI（元芒SDK 占用摄像头，设置时先关闭，保存后按新区域重新初始化），
    /// mode 1 相机扫商品名（CamAddGoodsFrm 按此区域裁剪）。
    /// </summary>
    public class FrmSetCamera : Form
    {
        private ComboBox cmbCamera;
        private PictureBox picPreview;
        private Button btnSave;
        private Button btnCancel;
        private Label lblTip;

        private readonly int mode;
        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoSource;
        /// <summary>
        /// Size of the last frame shown. ToFrame maps mouse positions with it, so it stays 640x480
        /// until the first frame arrives.
        /// </summary>
        private Size frameSize = new Size(640, 480);
        /// <summary>
        /// Selected area in frame pixels, used when no CameraPosion is stored. Mouse moves change
        /// it on the UI thread, and each frame reads it on the capture thread.
        /// </summary>
        private Rectangle currentRect = new Rectangle(19, 22, 402, 328);
        private Point? dragStart;
        private bool saved;
        /// <summary>
        /// Set when mode 0 found the SDK initialised and closed it, so the SDK is restarted on
        /// close even without a save.
        /// </summary>
        private bool sdkWasRunning;

        public FrmSetCamera(int mode)
        {
            this.mode = mode;
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string ext = FoodAiHelper.getItem("CameraPosion");
            if (!string.IsNullOrEmpty(ext))
                currentRect = JsonConvert.DeserializeObject<Rectangle>(ext);
            if (mode == 0 && FoodAiHelper.sdkInitSuccess)
            {
                sdkWasRunning = true;
                FoodAiHelper.Close();
            }
            videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (videoDevices.Count == 0)
            {
                lblTip.Text = RenriTecConfig.zh("没有找到摄像头设备，请连接摄像头后重试。");
                btnSave.Enabled = false;
                return;
            }
            foreach (FilterInfo device in videoDevices)
            {
                cmbCamera.Items.Add(device.Name);
            }
            int camid;
            // An unreadable, negative or out-of-range index falls back to the first device, e.g. a
            // stored 3 with two cameras gives 0. Setting SelectedIndex raises
            // SelectedIndexChanged, which starts the preview.
            if (!int.TryParse(FoodAiHelper.getItem("SelectCamera"), out camid) || camid < 0 || camid >= videoDevices.Count)
                camid = 0;
            cmbCamera.SelectedIndex = camid;
        }

        private void cmbCamera_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stops the previous device first, so only one source feeds the preview.
            StopCamera();
            try
            {
                videoSource = new VideoCaptureDevice(videoDevices[cmbCamera.SelectedIndex].MonikerString);
                // Example: with 640x480 and 1920x1080 offered, mode 0 takes 640x480 and mode 1
                // takes 1920x1080, the larger area. Without a 640x480 entry, mode 0 uses the first
                // capability.
                if (videoSource.VideoCapabilities.Length > 0)
                {
                    // 食物AI 的 SDK 画面是 640x480；相机扫商品名取最大分辨率（与 CamAddGoodsFrm 一致）
                    videoSource.VideoResolution = mode == 0
                        ? videoSource.VideoCapabilities.FirstOrDefault(x => x.FrameSize == new Size(640, 480)) ?? videoSource.VideoCapabilities[0]
                        : videoSource.VideoCapabilities.OrderByDescending(x => x.FrameSize.Width * x.FrameSize.Height).First();
                }
                videoSource.NewFrame += VideoSource_NewFrame;
                videoSource.Start();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Camera, "FrmSetCamera", "启动摄像头失败: " + ex.Message);
                lblTip.Text = RenriTecConfig.zh("启动摄像头失败") + ": " + ex.Message;
            }
        }

        private void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // The frame is cloned so the copy outlives the event. Once posted, the copy belongs to
            // the preview. If it cannot be posted, it is disposed here.
            Bitmap frame = (Bitmap)eventArgs.Frame.Clone();
            using (Graphics g = Graphics.FromImage(frame))
            using (Pen pen = new Pen(Color.Red, 4))
            {
                // The rectangle is drawn into the frame itself, so it scales with the image in the
                // preview.
                g.DrawRectangle(pen, currentRect);
            }
            if (IsDisposed || !IsHandleCreated)
            {
                frame.Dispose();
                return;
            }
            try
            {
                BeginInvoke(new Action(() =>
                {
                    frameSize = frame.Size;
                    Image old = picPreview.Image;
                    picPreview.Image = frame;
                    old?.Dispose();
                }));
            }
            catch (InvalidOperationException)
            {
                frame.Dispose();
            }
        }

        /// <summary>
        /// 预览控件坐标换算成画面像素坐标（PictureBoxSizeMode.Zoom）
        /// </summary>
        private Point ToFrame(Point p)
        {
            // Example: a 640x480 box showing a 1280x720 frame gives scale = min(0.5, 0.667) = 0.5.
            // The image is 640x360, so top = 60, and a click at (100, 60) maps to (200, 0).
            float scale = Math.Min((float)picPreview.Width / frameSize.Width, (float)picPreview.Height / frameSize.Height);
            float left = (picPreview.Width - frameSize.Width * scale) / 2;
            float top = (picPreview.Height - frameSize.Height * scale) / 2;
            int x = (int)((p.X - left) / scale);
            int y = (int)((p.Y - top) / scale);
            // The point is clamped to 0..Width and 0..Height, so dragging past the image edge
            // stops at the border.
            return new Point(Math.Max(0, Math.Min(frameSize.Width, x)), Math.Max(0, Math.Min(frameSize.Height, y)));
        }

        private void picPreview_MouseDown(object sender, MouseEventArgs e)
        {
            // Any button starts a drag point, but MouseMove only reshapes the area while the left
            // button is held.
            dragStart = ToFrame(e.Location);
        }

        private void picPreview_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null || e.Button != MouseButtons.Left)
                return;
            Point a = dragStart.Value;
            Point b = ToFrame(e.Location);
            // Built from the two corners in sorted order, so dragging in any direction gives a
            // positive width and height.
            currentRect = Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }

        private void picPreview_MouseUp(object sender, MouseEventArgs e)
        {
            dragStart = null;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // An area under 10 pixels on either side is refused, e.g. 300x8. Nothing is stored in
            // that case.
            if (currentRect.Width < 10 || currentRect.Height < 10)
            {
                lblTip.Text = RenriTecConfig.zh("请在画面上拖出识别区域");
                return;
            }
            FoodAiHelper.setItem("SelectCamera", cmbCamera.SelectedIndex.ToString());
            FoodAiHelper.setItem("CameraPosion", JsonConvert.SerializeObject(currentRect));
            saved = true;
            DialogResult = DialogResult.OK;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            StopCamera();
            // 食物AI：摄像头交还给 SDK，保存了新区域时按新区域初始化
            if (mode == 0 && (saved || sdkWasRunning))
            {
                // Only after a save is the returned message shown. After a cancel the message is
                // dropped.
                string msg = FoodAiHelper.Init(saved);
                if (saved && !string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(RenriTecConfig.zh(msg), RenriTecConfig.zh("提示"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            base.OnFormClosed(e);
        }

        private void StopCamera()
        {
            if (videoSource == null)
                return;
            videoSource.NewFrame -= VideoSource_NewFrame;
            // WaitForStop blocks until capture ends, so the device is released before Init runs or
            // another device opens.
            if (videoSource.IsRunning)
            {
                videoSource.SignalToStop();
                videoSource.WaitForStop();
            }
            videoSource = null;
        }

        private void InitializeComponent()
        {
            this.cmbCamera = new System.Windows.Forms.ComboBox();
            this.picPreview = new System.Windows.Forms.PictureBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblTip = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // cmbCamera
            // 
            this.cmbCamera.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCamera.Location = new System.Drawing.Point(12, 12);
            this.cmbCamera.Name = "cmbCamera";
            this.cmbCamera.Size = new System.Drawing.Size(300, 20);
            this.cmbCamera.SelectedIndexChanged += new System.EventHandler(this.cmbCamera_SelectedIndexChanged);
            // 
            // picPreview
            // 
            this.picPreview.BackColor = System.Drawing.Color.Black;
            this.picPreview.Location = new System.Drawing.Point(12, 40);
            this.picPreview.Name = "picPreview";
            this.picPreview.Size = new System.Drawing.Size(640, 480);
            this.picPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picPreview.TabStop = false;
            this.picPreview.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picPreview_MouseDown);
            this.picPreview.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picPreview_MouseMove);
            this.picPreview.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picPreview_MouseUp);
            // 
            // lblTip
            // 
            this.lblTip.Location = new System.Drawing.Point(12, 532);
            this.lblTip.Name = "lblTip";
            this.lblTip.Size = new System.Drawing.Size(416, 32);
            this.lblTip.Text = RenriTecConfig.zh("在画面上拖出识别区域");
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(552, 532);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 32);
            this.btnSave.Text = RenriTecConfig.zh("保存");
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(440, 532);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.Text = RenriTecConfig.zh("取消");
            // 
            // FrmSetCamera
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(664, 576);
            this.Controls.Add(this.cmbCamera);
            this.Controls.Add(this.picPreview);
            this.Controls.Add(this.lblTip);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSetCamera";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = RenriTecConfig.zh("摄像头设置");
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
