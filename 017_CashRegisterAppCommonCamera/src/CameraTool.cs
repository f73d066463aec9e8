/*
 * Shows a live camera preview, lets the user freeze one frame, and on confirmation saves it as a
 * JPEG and reports the result to the calling program before ending the process. The constructor
 * stores the mode and record id in static fields, then finds the cameras and starts capture.
 * AForge frame events arrive off the UI thread: each one replaces the shared current frame under a
 * lock and posts a copy to the live preview. Taking a photo copies that frame into an overlay.
 * Confirming saves the overlay image and, depending on the mode, uploads it or registers it as a
 * face image first, then writes a JSON notice into an INI-style file.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CashRegisterApp.Common.Camera
{
    public class CameraTool : Form
    {
        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoSource;
        /// <summary>
        /// Latest captured frame, owned by this form; it is replaced or disposed only while holding
        /// frameLock, because the capture thread writes it and UI handlers read it.
        /// </summary>
        private Bitmap currentFrame;
        private readonly object frameLock = new object();
        private string saveDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localimgs");
        /// <summary>
        /// Mode, id and path are static, so every instance shares them and the most recently
        /// constructed form's values apply.
        /// </summary>
        private static FuncType funcType;
        private static string dataId;
        private static string filePath;
        /// <summary>
        /// Re-entry guard for the confirm button; it is set while a save or upload runs and cleared
        /// on each way out of that handler.
        /// </summary>
        private static bool loading = false;

        private System.ComponentModel.IContainer components;
        private PictureBox previewPanel;
        private Panel panel1;
        private PictureBox Btn_Camera;
        private PictureBox Btn_Upload;
        private PictureBox Btn_Cancel;
        private PictureBox Pic_Priview;

        public CameraTool(string type, string id)
        {
            // Enum.Parse throws when type is not a FuncType member name, so an unknown mode aborts
            // construction before any camera starts.
            funcType = (FuncType)Enum.Parse(typeof(FuncType), type);
            dataId = id;
            LogManager.Log.OpenStatus(true);
            InitializeComponent();
            InitializeUI();
            DiscoverCameras();
            TopMost = true;
            // Clears photos left in the VipPhopo folder on a background task; a failed delete, for
            // example a file still open, is silently ignored.
            Task.Run(() =>
            {
                string tempDir = "VipPhopo";
                tempDir = Path.Combine(saveDirectory, tempDir);
                if (Directory.Exists(tempDir))
                {
                    try
                    {
                        Directory.Delete(tempDir, true);
                    }
                    catch
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Starts in live-capture state: the overlay and the confirm and cancel buttons are hidden,
        /// and only the shutter button shows.
        /// </summary>
        private void InitializeUI()
        {
            // 窗体设置
            HidePreview();
            StartPosition = FormStartPosition.CenterScreen;
            this.previewPanel.SizeMode = PictureBoxSizeMode.Zoom;
            this.Pic_Priview.SizeMode = PictureBoxSizeMode.Zoom;
        }

        /// <summary>
        /// 发现摄像头
        /// </summary>
        private void DiscoverCameras()
        {
            // Enumerates DirectShow video input devices; if there are none, the user is told and
            // the whole process exits.
            videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);

            if (videoDevices.Count == 0)
            {
                MessageBox.Show("没有找到可用的摄像头设备。请确保摄像头已连接并安装了驱动程序。",
                    "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
                return;
            }
            Start();
        }


        /// <summary>
        /// 开始摄像头
        /// </summary>
        private void Start()
        {
            // A second call while capture is already running does nothing.
            if (videoSource != null && videoSource.IsRunning)
                return;

            try
            {
                // Camera choice comes from the cached faceSetting JSON; with no cached value a
                // default FaceSettingDto is used.
                string faceSetting = getItem("faceSetting");
                FaceSettingDto faceSettingDto = new FaceSettingDto();
                if (!string.IsNullOrEmpty(faceSetting))
                {
                    faceSettingDto = JsonConvert.DeserializeObject<FaceSettingDto>(faceSetting);
                }

                int cameraIndex = faceSettingDto.cameraIndex;
                // An out-of-range index falls back to the first device; for example, a stored
                // index 3 with two cameras connected opens device 0.
                if (cameraIndex < 0 || cameraIndex >= videoDevices.Count)
                {
                    cameraIndex = 0;
                }

                LogManager.Log.Write(LogType.Camera, "摄像头", $"启动摄像头: {videoDevices[cameraIndex].MonikerString}");
                videoSource = new VideoCaptureDevice(videoDevices[cameraIndex].MonikerString);

                // 尝试设置高配分辨率
                if (videoSource.VideoCapabilities.Length > 0)
                {
                    // Picks the capability with the most pixels, so 1920x1080 (2,073,600) beats
                    // 1280x720 (921,600); frame rate plays no part.
                    var bestResolution = videoSource.VideoCapabilities
                        .OrderByDescending(x => x.FrameSize.Width * x.FrameSize.Height)
                        .FirstOrDefault();

                    videoSource.VideoResolution = bestResolution;
                    LogManager.Log.Write(LogType.Camera, "摄像头", $"使用分辨率: {bestResolution.FrameSize.Width}x{bestResolution.FrameSize.Height}");
                }

                // Handlers are attached before Start so the first frames are not missed;
                // StopCamera detaches the same three.
                videoSource.NewFrame += VideoSource_NewFrame;
                videoSource.VideoSourceError += VideoSource_VideoSourceError;
                videoSource.PlayingFinished += VideoSource_PlayingFinished;
                videoSource.Start();
            }
            catch (Exception ex)
            {
                // On failure the form stays open with no preview, and the message box is the only
                // signal to the user.
                LogManager.Log.Write(LogType.Camera, "摄像头", $"启动摄像头失败: {ex.StackTrace}");

                MessageBox.Show($"启动摄像头失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Reads one value from the local SQLite key-value cache; single quotes in the key are
        /// doubled before it is placed in the SQL text, and a missing row yields an empty string
        /// rather than null.
        /// </summary>
        private static string getItem(string key)
        {
            string key1 = key.Replace("'", "''");
            object obj = SqliteAccess.ExecuteScalar($"select v from t_saas_cache where k = '{key1}'");
            return obj != null ? obj.ToString() : "";
        }

        /// <summary>
        /// 新视频帧事件
        /// </summary>
        private void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // The event's bitmap belongs to the capture source, so it is cloned; that copy becomes
            // currentFrame and the previous one is disposed under the lock.
            try
            {
                // 克隆当前帧
                Bitmap newFrame = (Bitmap)eventArgs.Frame.Clone();

                // 更新当前帧
                lock (frameLock)
                {
                    currentFrame?.Dispose();
                    currentFrame = newFrame;
                }

                // 显示预览（在 UI 线程）
                if (previewPanel.IsHandleCreated && !previewPanel.IsDisposed)
                {
                    // 创建副本用于显示
                    Bitmap display = (Bitmap)newFrame.Clone();
                    // A second clone goes to the UI, so disposing currentFrame on the next frame
                    // cannot remove the image the PictureBox is showing; BeginInvoke keeps the
                    // capture thread from waiting on the UI thread.
                    previewPanel.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // The preview box owns its images: the old one is disposed when
                            // replaced, and if the assignment throws, the new copy is disposed
                            // instead.
                            previewPanel.Image?.Dispose();
                            previewPanel.Image = display;
                        }
                        catch
                        {
                            display.Dispose();
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // 忽略帧处理错误
                LogManager.Log.Write(LogType.Camera, "摄像头", $"处理帧失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 视频源错误事件
        /// </summary>
        private void VideoSource_VideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            // Source errors are only logged; nothing restarts capture.
            LogManager.Log.Write(LogType.Camera, "摄像头", $"视频源错误: {eventArgs.Description}");
        }

        /// <summary>
        /// 播放完成事件
        /// </summary>
        private void VideoSource_PlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            LogManager.Log.Write(LogType.Camera, "摄像头", $"视频停止: {reason}");
        }

        /// <summary>
        /// 停止摄像头
        /// </summary>
        private void StopCamera()
        {
            // Handlers are removed before SignalToStop so no new frames reach the preview while
            // stopping; WaitForStop blocks until the capture thread ends, after which the frame
            // fields can be released.
            if (videoSource != null && videoSource.IsRunning)
            {
                videoSource.NewFrame -= VideoSource_NewFrame;
                videoSource.VideoSourceError -= VideoSource_VideoSourceError;
                videoSource.PlayingFinished -= VideoSource_PlayingFinished;
                videoSource.SignalToStop();
                videoSource.WaitForStop();
                videoSource = null;
            }

            previewPanel.Image?.Dispose();
            previewPanel.Image = null;

            // Locked so a frame handler still running cannot swap currentFrame while it is being
            // disposed.
            lock (frameLock)
            {
                currentFrame?.Dispose();
                currentFrame = null;
            }
        }

        #region 按钮

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window stops capture and then ends the whole process, not just this
            // form.
            this.StopCamera();
            Environment.Exit(0);
        }

        private void Btn_Camera_Click(object sender, EventArgs e)
        {
            // Checks for a frame without the lock; ShowPreview checks again under the lock, so a
            // frame is copied only if one still exists.
            loading = false;
            // 拍摄照片
            if (currentFrame == null)
                return;

            try
            {
                ShowPreview();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"保存照片失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Freezes the current frame: a clone taken under the lock goes into the overlay, which is
        /// frontmost in the control order and covers the live preview, while the shutter button
        /// swaps for confirm and cancel.
        /// </summary>
        private void ShowPreview()
        {
            Bitmap clone;
            lock (frameLock)
            {
                if (currentFrame == null) return;
                clone = (Bitmap)currentFrame.Clone();
            }
            Pic_Priview.Image?.Dispose();
            Pic_Priview.Image = clone;
            Pic_Priview.SizeMode = PictureBoxSizeMode.Zoom;
            Pic_Priview.Show();
            Btn_Camera.Hide();
            Btn_Upload.Show();
            Btn_Cancel.Show();
        }

        /// <summary>
        /// Returns to live mode; the overlay keeps its last image until the next ShowPreview
        /// disposes it.
        /// </summary>
        private void HidePreview()
        {
            Pic_Priview.Hide();
            Btn_Camera.Show();
            Btn_Upload.Hide();
            Btn_Cancel.Hide();
        }

        private void Btn_Cancel_Click(object sender, EventArgs e)
        {
            loading = false;
            HidePreview();
        }

        private void Btn_Upload_Click(object sender, EventArgs e)
        {
            try
            {
                if (loading) return;
                loading = true;
                // Default naming is dataId_guid.jpg in VipPhopo, so each confirm adds a new file;
                // GoodsManage instead writes Purchase/dataId.jpg, overwriting any earlier photo
                // for the same id.
                string fileName = dataId + '_' + Guid.NewGuid().ToString() + ".jpg";
                string dir = "VipPhopo";
                if (funcType == FuncType.GoodsManage)
                {
                    dir = "Purchase";
                    fileName = dataId + ".jpg";
                }
                dir = Path.Combine(saveDirectory, dir);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                filePath = Path.Combine(dir, fileName);
                // Saves the overlay image, which is the frame frozen by ShowPreview, not the live
                // frame.
                Pic_Priview.Image.Save(filePath, System.Drawing.Imaging.ImageFormat.Jpeg);

                var noticeInfo = new FileWatchInfo();
                // Upload mode reports the identifier returned by UploadImage; an empty result
                // counts as failure and the form stays open.
                if (funcType == FuncType.Upload)
                {
                    string openId = VipSerives.UploadImage(filePath);
                    if (string.IsNullOrEmpty(openId))
                    {
                        loading = false;
                        MessageBox.Show("上传图片失败");
                        return;
                    }
                    loading = false;
                    noticeInfo.Type = FileWatchNoticeType.UploadSuccess;
                    noticeInfo.Data = openId;
                }
                else if (funcType == FuncType.Face)
                {
                    string openId = VipSerives.UploadImage(filePath);
                    if (string.IsNullOrEmpty(openId))
                    {
                        loading = false;
                        MessageBox.Show("上传图片失败");
                        return;
                    }
                    // Face mode first uploads the file, then registers the same file for dataId; a
                    // non-empty des means registration failed, and the returned message is shown.
                    string mesage = VipSerives.AddFaceImg(dataId, filePath, out string des);
                    if (!String.IsNullOrEmpty(des))
                    {
                        loading = false;
                        MessageBox.Show(mesage);
                        return;
                    }
                    loading = false;
                    noticeInfo.Type = FileWatchNoticeType.FaceUploadSuccess;
                    noticeInfo.Data = openId;
                }
                else
                {
                    // Other modes skip the network and report the local path with forward slashes,
                    // e.g. C:\app\localimgs\VipPhopo\7_x.jpg becomes
                    // C:/app/localimgs/VipPhopo/7_x.jpg.
                    noticeInfo.Type = FileWatchNoticeType.TakePhotoSuccess;
                    noticeInfo.Data = filePath.Replace("\\", "/");
                }
                // The caller learns the outcome from the serialized FileWatchInfo, written under
                // section info, key data, in changefile.dat next to the executable; the process
                // then exits.
                IniHelper mjWatchIniHelper = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\changefile.dat");
                mjWatchIniHelper.WriteIniFile("info", "data",
                    JsonConvert.SerializeObject(noticeInfo));
                loading = false;
                Environment.Exit(0);
                this.StopCamera();
                return;
            }
            catch (Exception ex)
            {
                // Any exception from saving, uploading or writing the notice leaves the form open
                // and shows the stack trace, so the user can try again.
                loading = false;
                MessageBox.Show($"操作失败: {ex.StackTrace}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                loading = false;
            }
        }
        #endregion

        /// <summary>
        /// Releases designer components only; the camera and frames are released by StopCamera.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pic_Priview is added first, so it is frontmost and covers previewPanel when shown;
        /// panel1 is docked at the bottom and holds the three image buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.Btn_Cancel = new PictureBox();
            this.Btn_Upload = new PictureBox();
            this.Btn_Camera = new PictureBox();
            this.Pic_Priview = new PictureBox();
            this.previewPanel = new PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Cancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Upload)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Camera)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Pic_Priview)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.previewPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.Control;
            this.panel1.Controls.Add(this.Btn_Cancel);
            this.panel1.Controls.Add(this.Btn_Upload);
            this.panel1.Controls.Add(this.Btn_Camera);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 437);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(472, 85);
            this.panel1.TabIndex = 5;
            // 
            // Btn_Cancel
            // 
            this.Btn_Cancel.Anchor = AnchorStyles.None;
            this.Btn_Cancel.Cursor = Cursors.Hand;
            this.Btn_Cancel.Image = global::CashRegisterApp.Common.Camera.Properties.Resources.取消;
            this.Btn_Cancel.Location = new Point(139, 7);
            this.Btn_Cancel.Name = "Btn_Cancel";
            this.Btn_Cancel.Size = new Size(58, 63);
            this.Btn_Cancel.SizeMode = PictureBoxSizeMode.Zoom;
            this.Btn_Cancel.TabIndex = 3;
            this.Btn_Cancel.TabStop = false;
            this.Btn_Cancel.Click += new EventHandler(this.Btn_Cancel_Click);
            // 
            // Btn_Upload
            // 
            this.Btn_Upload.Anchor = AnchorStyles.None;
            this.Btn_Upload.Cursor = Cursors.Hand;
            this.Btn_Upload.Image = global::CashRegisterApp.Common.Camera.Properties.Resources.确定;
            this.Btn_Upload.Location = new Point(276, 7);
            this.Btn_Upload.Name = "Btn_Upload";
            this.Btn_Upload.Size = new Size(58, 63);
            this.Btn_Upload.SizeMode = PictureBoxSizeMode.Zoom;
            this.Btn_Upload.TabIndex = 2;
            this.Btn_Upload.TabStop = false;
            this.Btn_Upload.Click += new EventHandler(this.Btn_Upload_Click);
            // 
            // Btn_Camera
            // 
            this.Btn_Camera.Anchor = AnchorStyles.None;
            this.Btn_Camera.Cursor = Cursors.Hand;
            this.Btn_Camera.Image = global::CashRegisterApp.Common.Camera.Properties.Resources.相机;
            this.Btn_Camera.Location = new Point(203, 6);
            this.Btn_Camera.Name = "Btn_Camera";
            this.Btn_Camera.Size = new Size(67, 63);
            this.Btn_Camera.TabIndex = 0;
            this.Btn_Camera.TabStop = false;
            this.Btn_Camera.Click += new EventHandler(this.Btn_Camera_Click);
            // 
            // Pic_Priview
            // 
            this.Pic_Priview.Dock = DockStyle.Fill;
            this.Pic_Priview.Location = new Point(0, 0);
            this.Pic_Priview.Name = "Pic_Priview";
            this.Pic_Priview.Size = new Size(472, 437);
            this.Pic_Priview.TabIndex = 6;
            this.Pic_Priview.TabStop = false;
            // 
            // previewPanel
            // 
            this.previewPanel.BackColor = SystemColors.Control;
            this.previewPanel.Dock = DockStyle.Fill;
            this.previewPanel.Location = new Point(0, 0);
            this.previewPanel.Margin = new Padding(10, 9, 10, 9);
            this.previewPanel.Name = "previewPanel";
            this.previewPanel.Size = new Size(472, 522);
            this.previewPanel.TabIndex = 4;
            this.previewPanel.TabStop = false;
            // 
            // CameraTool
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(472, 522);
            this.Controls.Add(this.Pic_Priview);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.previewPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CameraTool";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "照片采集";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Cancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Upload)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Camera)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Pic_Priview)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.previewPanel)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
