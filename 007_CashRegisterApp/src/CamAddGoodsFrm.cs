/*
 * Shows a live camera preview for adding goods by image recognition. A DirectShow device pushes
 * frames to VideoSource_NewFrame, which keeps an unmarked copy in currentFrame under frameLock and
 * hands a copy with the red frame drawn on it to the PictureBox. Clicking the button crops the
 * latest unmarked frame to currentRect, saves it as a JPEG, and passes it on a background task to
 * SearchData, which signs and uploads the image and maps the returned items. The result comes back
 * on the UI thread, is raised through OnRecognized as JSON, and the form hides. Closing is turned
 * into hiding, so later ShowForm calls reuse the same window and capture device.
 */
namespace CashRegisterApp
{
    using AForge.Video;
    using AForge.Video.DirectShow;
    using CashRegisterApp.Common.AppConfig;
    using CashRegisterApp.Common.DataAccess;
    using CashRegisterApp.Common.Entity;
    using CashRegisterApp.Common.LogManager;
    using CashRegisterApp.Common.NetWork;
    using CashRegisterApp.Common.ThirdPackage;
    using CashRegisterApp.Common.Tools;
    using CashRegisterApp.Common.TransData.MealCluster.Models;
    using CashRegisterApp.HtmlEventBound.Components;
    using static FrmFace;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using LoginInfo = CashRegisterApp.Common.TransData.MealCluster.Models.LoginInfo;

    /// <summary>
    /// AI 加菜摄像头弹窗。VideoCaptureDevice 事件回调直接刷新 UI 控件比较费事，
    /// 本窗体用独立的 VideoCaptureDevice + PictureBox 自行绘制实时画面，
    /// 点击「识别」按红框裁剪当前帧并保存到 localimgs\AiRecognize\，然后调用 SearchData。
    /// </summary>
    public partial class CamAddGoodsFrm : Form
    {
        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoSource;
        /// <summary>
        /// Latest unmarked frame, used only as the source for cropping. It is replaced and disposed
        /// under frameLock, because the capture thread writes it while the UI thread clones it.
        /// </summary>
        private Bitmap currentFrame;
        /// <summary>
        /// Frames are dropped while this is false. HideForm clears it without stopping the device,
        /// so a hidden form keeps capturing but draws nothing.
        /// </summary>
        private volatile bool isRunning;
        private volatile bool recognizing;
        /// <summary>
        /// Set when the user presses the button during recognition. The UI-thread callback checks
        /// it and throws the late result away.
        /// </summary>
        private volatile bool cancelled;
        private PictureBox loadingOverlay;


        /// <summary>
        /// Static, so the most recently constructed form's HtmlEventBound is the one the static
        /// SearchData uses for all instances.
        /// </summary>
        private static CashRegisterApp.HtmlEventBound.Components.HtmlEventBound bound;

        public event Action<string> OnRecognized;

        private readonly object frameLock = new object();

        /// <summary>
        /// Crop and overlay rectangle in frame pixels. ShowForm replaces it with the cached
        /// "CameraPosion" value when one exists. ClampRect fits it to each frame before use.
        /// </summary>
        private Rectangle currentRect = new Rectangle(19, 22, 402, 328);

        public CamAddGoodsFrm(CashRegisterApp.HtmlEventBound.Components.HtmlEventBound htmlEventBound)
        {
            bound = htmlEventBound;
            InitializeComponent();
            StartPosition = FormStartPosition.CenterScreen;
            previewPanel.SizeMode = PictureBoxSizeMode.Zoom;
            InitLoadingOverlay();
        }

        private void InitLoadingOverlay()
        {
            // White overlay that fills previewPanel and covers the live video while recognition
            // runs. It starts hidden.
            loadingOverlay = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.CenterImage,
                BackColor = Color.White,
                Dock = DockStyle.Fill,
                Visible = false
            };

            try
            {
                string gifPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "html", "base", "images", "ailoading.gif");
                if (File.Exists(gifPath))
                {
                    // The stream is left open because an image loaded with Image.FromStream needs
                    // its stream for its whole lifetime. Reading the bytes first means the GIF
                    // file is not kept locked.
                    MemoryStream ms = new MemoryStream(File.ReadAllBytes(gifPath));
                    loadingOverlay.Image = Image.FromStream(ms);
                }
                else
                {
                    Log.Write(LogType.INFO, nameof(CamAddGoodsFrm), $"识别中加载图不存在: {gifPath}");
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, nameof(CamAddGoodsFrm), $"加载 ailoading.png 失败: {ex.Message}");
            }

            // Added as a child of previewPanel so that Dock.Fill covers only the video area, not
            // the title or the button bar.
            previewPanel.Controls.Add(loadingOverlay);
            loadingOverlay.BringToFront();
        }

        private void ShowLoadingOverlay(bool show)
        {
            if (loadingOverlay == null || loadingOverlay.IsDisposed) return;
            if (InvokeRequired)
            {
                // Can be called from the recognition task, so the call is re-posted to the UI
                // thread.
                BeginInvoke(new Action(() => ShowLoadingOverlay(show)));
                return;
            }
            loadingOverlay.Visible = show;
            if (show) loadingOverlay.BringToFront();
        }

        private void DiscoverCameras()
        {
            // Enumerates the devices again on every call, so a camera plugged in after an earlier
            // ShowForm can be found.
            videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);

            if (videoDevices.Count == 0)
            {
                MessageBox.Show(RenriTecConfig.zh("没有找到可用的摄像头设备。请确保摄像头已连接并安装了驱动程序。"),
                    RenriTecConfig.zh("错误"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // With no camera, the form closes. FormClosing turns this into HideForm, so the
                // instance stays usable.
                Close();
                return;
            }

            StartCamera();
        }

        public void ShowForm()
        {
            // Read before the thread check, so on a worker thread the setting is read once here
            // and again inside the re-posted call.
            string ext = FoodAiHelper.getItem("CameraPosion");
            if (!string.IsNullOrEmpty(ext))
                currentRect = JsonConvert.DeserializeObject<Rectangle>(ext);

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => ShowForm()));
                return;
            }

            TopMost = true;
            Show();
            this.BringToFront();

            isRunning = true;

            // Already capturing after an earlier ShowForm: setting isRunning above is enough to
            // resume drawing frames.
            if (videoSource != null && videoSource.IsRunning)
                return;

            if (videoSource != null && !videoSource.IsRunning)
            {
                // A device that stopped on its own is dropped and unsubscribed, so DiscoverCameras
                // builds a fresh one and the handler is not attached twice.
                videoSource.NewFrame -= VideoSource_NewFrame;
                videoSource = null;
            }

            DiscoverCameras();
        }

        public void HideForm()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(HideForm));
                return;
            }
            // Only pauses drawing. The device keeps running so that the next ShowForm resumes
            // without restarting it.
            isRunning = false;
            ShowLoadingOverlay(false);
            RestoreRecognizeUI();
            Hide();
        }

        private void StartCamera()
        {
            int camid = 0;
            // Camera index comes from the local cache table and defaults to 0. An index beyond the
            // device list makes videoDevices[camid] throw, which the catch below reports.
            string cameraID = getItem("SelectCamera");
            if (!string.IsNullOrEmpty(cameraID) && int.TryParse(cameraID, out int id))
                camid = id;

            if (videoSource != null && videoSource.IsRunning)
                return;

            try
            {
                videoSource = new VideoCaptureDevice(videoDevices[camid].MonikerString);

                if (videoSource.VideoCapabilities.Length > 0)
                {
                    // Picks the mode with the most pixels: for 640x480 and 1280x720, 1280x720 wins
                    // because 921600 is greater than 307200.
                    var bestResolution = videoSource.VideoCapabilities
                        .OrderByDescending(x => x.FrameSize.Width * x.FrameSize.Height)
                        .FirstOrDefault();
                    videoSource.VideoResolution = bestResolution;
                }

                isRunning = true;
                // The handler runs on the device's capture thread, not the UI thread.
                videoSource.NewFrame += VideoSource_NewFrame;
                videoSource.Start();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, nameof(CamAddGoodsFrm), $"启动摄像头失败: {ex.Message}");
                MessageBox.Show("启动摄像头失败: " + ex.Message, RenriTecConfig.zh("错误"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            if (!isRunning)
                return;

            try
            {
                // The handler keeps its own copy, so the stored frame and the preview image each
                // own a separate bitmap.
                Bitmap newFrame = (Bitmap)eventArgs.Frame.Clone();

                lock (frameLock)
                {
                    currentFrame?.Dispose();
                    // A second clone is stored before the red frame is drawn, so the saved crop
                    // never includes the overlay.
                    currentFrame = (Bitmap)newFrame.Clone();
                }

                // 叠加红框（只作用于预览副本）
                DrawRecognizeRect(newFrame);

                // Ownership of newFrame passes to UpdatePreviewImage, which either shows it or
                // disposes it.
                UpdatePreviewImage(newFrame);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, nameof(CamAddGoodsFrm), $"帧处理异常: {ex.Message}");
            }
        }

        /// <summary>把 currentRect 红框绘制到预览副本上（裁剪前的叠加显示）</summary>
        private void DrawRecognizeRect(Bitmap frame)
        {
            if (frame == null) return;
            try
            {
                // Clamped so the pen never draws outside a frame smaller than currentRect. An
                // empty result skips the overlay.
                Rectangle safe = ClampRect(currentRect, frame.Width, frame.Height);
                if (safe.Width <= 0 || safe.Height <= 0) return;

                using (Graphics g = Graphics.FromImage(frame))
                using (Pen pen = new Pen(Color.Red, 10))
                {
                    g.DrawRectangle(pen, safe);
                }
            }
            catch
            {
                // 叠加失败不影响视频
            }
        }

        private void UpdatePreviewImage(Bitmap newFrame)
        {
            // Frames can arrive after the form is disposed; the bitmap is freed here because no
            // control will own it.
            if (this.IsDisposed || previewPanel.IsDisposed)
            {
                newFrame?.Dispose();
                return;
            }

            try
            {
                if (this.InvokeRequired)
                {
                    // Posted asynchronously so the capture thread never blocks on the UI thread.
                    this.BeginInvoke(new Action(() => UpdatePreviewImage(newFrame)));
                    return;
                }

                Image oldImage = previewPanel.Image;
                previewPanel.Image = newFrame;
                // The old image is disposed only after the PictureBox has switched to the new one,
                // so it is never painting a disposed bitmap.
                oldImage?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                newFrame?.Dispose();
            }
        }

        /// <summary>把矩形裁剪到帧尺寸范围内，避免越界返回空 Rectangle(0,0,0,0)</summary>
        private static Rectangle ClampRect(Rectangle rect, int imgWidth, int imgHeight)
        {
            // Clamps the origin into the image, then limits the size to the space left. Example:
            // rect (19,22,402,328) on a 320x240 frame gives x=19, y=22, w=min(402,301)=301,
            // h=min(328,218)=218. A negative X becomes 0 without reducing the width.
            int x = Math.Max(0, Math.Min(rect.X, imgWidth));
            int y = Math.Max(0, Math.Min(rect.Y, imgHeight));
            int w = Math.Max(0, Math.Min(rect.Width, imgWidth - x));
            int h = Math.Max(0, Math.Min(rect.Height, imgHeight - y));
            return new Rectangle(x, y, w, h);
        }

        private void BtnConfirm_Click(object sender, EventArgs e)
        {
            // 识别中再次点击按钮 → 取消
            if (recognizing)
            {
                // The request already sent is not stopped; the flag only makes the UI callback
                // discard its result.
                cancelled = true;
                Log.Write(LogType.INFO, nameof(CamAddGoodsFrm), "用户取消识别");
                RestoreRecognizeUI();
                return;
            }

            Bitmap frameCopy = null;
            lock (frameLock)
            {
                // Cloned inside the lock, because the capture thread may dispose currentFrame at
                // any moment.
                if (currentFrame != null)
                    frameCopy = (Bitmap)currentFrame.Clone();
            }

            if (frameCopy == null)
            {
                MessageBox.Show(RenriTecConfig.zh("摄像头尚未就绪，请稍后再试。"),
                    RenriTecConfig.zh("提示"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // ---- 将当前帧按红框裁剪 ----
            string saveDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localimgs", "AiRecognize");
            if (!Directory.Exists(saveDir))
                Directory.CreateDirectory(saveDir);

            // File name is a timestamp to the second plus the first 8 hex characters of a new
            // GUID, so two clicks in the same second still get different names.
            string fileName = $"recognize_{DateTime.Now:yyyyMMddHHmmss}_{Guid.NewGuid().ToString("N").Substring(0, 8)}.jpg";
            string filePath = Path.Combine(saveDir, fileName);

            try
            {
                using (frameCopy)
                {
                    Rectangle safe = ClampRect(currentRect, frameCopy.Width, frameCopy.Height);
                    // A rectangle lying wholly outside the frame clamps to zero size; the whole
                    // frame is saved instead.
                    if (safe.Width > 0 && safe.Height > 0)
                    {
                        // Copies just the safe region, at 1:1 pixel scale, into a new bitmap with
                        // the source pixel format.
                        using (Bitmap cropped = new Bitmap(safe.Width, safe.Height, frameCopy.PixelFormat))
                        {
                            using (Graphics g = Graphics.FromImage(cropped))
                            {
                                g.DrawImage(frameCopy, new Rectangle(0, 0, safe.Width, safe.Height),
                                    safe, GraphicsUnit.Pixel);
                            }
                            cropped.Save(filePath, ImageFormat.Jpeg);
                        }
                    }
                    else
                    {
                        frameCopy.Save(filePath, ImageFormat.Jpeg);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存图片失败: " + ex.Message,
                    RenriTecConfig.zh("错误"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // ---- 显示 loading + 改为「取消」按钮 ----
            recognizing = true;
            cancelled = false;
            // The button now means cancel until RestoreRecognizeUI or the result callback resets
            // it.
            lblTitle.Text = RenriTecConfig.zh("识别中");
            btnConfirm.Text = RenriTecConfig.zh("取消");
            ShowLoadingOverlay(true);

            // ---- 后台线程：识别 → 回 UI 线程触发回调（再次判断取消状态）----
            System.Threading.Tasks.Task.Run(() =>
            {
                string msg = "";
                List<CamAddGoodsItem> data = null;
                try
                {
                    // Runs on a thread-pool thread. Its UI work goes through BeginInvoke or
                    // methods that re-post themselves.
                    data = SearchData(filePath, out msg);
                    if (!data.Any())
                    {
                        // An empty list covers both "nothing found" and early failures such as a
                        // missing login. The title then shows the retry message.
                        RestoreRecognizeUI();
                        if (!this.IsDisposed)
                            this.BeginInvoke(new Action(() => lblTitle.Text = RenriTecConfig.zh("未识别到任何商品，请重试。")));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                    Log.Write(LogType.ERROR, nameof(CamAddGoodsFrm), "识别请求异常: " + ex.Message);
                }

                // Checked before BeginInvoke; a disposal in between is caught as
                // ObjectDisposedException below.
                if (this.IsDisposed) return;

                try
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // Checked on the UI thread, where the cancel click also runs, so the flag
                        // and the UI reset are seen in order.
                        if (cancelled)
                        {
                            Log.Write(LogType.INFO, nameof(CamAddGoodsFrm), "识别结果已取消，丢弃");
                            return;
                        }
                        recognizing = false;
                        // Subscribers receive the item list serialized as JSON. HideForm then
                        // restores the button and title for the next use.
                        OnRecognized?.Invoke(JsonConvert.SerializeObject(data));
                        HideForm();
                    }));
                }
                catch (ObjectDisposedException) { }
            });
        }

        /// <summary>恢复识别前的界面状态（按钮文字、overlay 隐藏、清除识别中标记）</summary>
        private void RestoreRecognizeUI()
        {
            if (this.IsDisposed) return;
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(RestoreRecognizeUI));
                return;
            }
            // Clearing this makes the next click start a new recognition instead of cancelling.
            recognizing = false;
            lblTitle.Text = RenriTecConfig.zh("智能识别");
            btnConfirm.Text = RenriTecConfig.zh("识别");
            ShowLoadingOverlay(false);
        }

        private void StopCamera()
        {
            try
            {
                isRunning = false;

                if (videoSource != null)
                {
                    // Unsubscribed before stopping so that no late frame reaches the handler while
                    // teardown proceeds.
                    videoSource.NewFrame -= VideoSource_NewFrame;
                    if (videoSource.IsRunning)
                    {
                        videoSource.SignalToStop();
                        // Blocks until the capture thread ends, so currentFrame cannot be
                        // rewritten after it is disposed below.
                        videoSource.WaitForStop();
                    }
                    videoSource = null;
                }

                ClearPreviewImage();

                lock (frameLock)
                {
                    currentFrame?.Dispose();
                    currentFrame = null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, nameof(CamAddGoodsFrm), $"停止摄像头失败: {ex.Message}");
            }
        }

        private void ClearPreviewImage()
        {
            if (this.IsDisposed || previewPanel.IsDisposed) return;

            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(ClearPreviewImage));
                    return;
                }

                Image oldImage = previewPanel.Image;
                previewPanel.Image = null;
                oldImage?.Dispose();
            }
            catch (ObjectDisposedException) { }
        }

        private void CamAddGoodsFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form is never really closed by the user; it is hidden, and the capture device
            // stays alive for reuse.
            e.Cancel = true;
            HideForm();
        }

        /// <summary>上传图片到 orderCardRecognition.action 识别 skuName</summary>
        public static List<CamAddGoodsItem> SearchData(string filePath, out string msg)
        {
            var lst = new List<CamAddGoodsItem>();
            string loginStr = getItem("cache_login");
            // Without cached login data or a terminal key, returns an empty list with a re-login
            // message and sends nothing.
            if (string.IsNullOrEmpty(loginStr))
            {
                msg = RenriTecConfig.zh("请重新登录");
                return lst;
            }

            if (string.IsNullOrEmpty(Config.termKey))
            {
                msg = RenriTecConfig.zh("请重新登录");//终端参数异常：请重新登录
                return lst;
            }

            LoginInfo ld = JsonConvert.DeserializeObject<LoginInfo>(loginStr);

            Request request = new Request();

            // The string to sign lists the same fields as the header, in alphabetical key order,
            // with channelType fixed at "01". MacHelper computes the sign from it with the
            // terminal key.
            var str = "appSn=" + Config.appSn + "&cashierId=" + ld.cashierId + "&channelType=01" + "&mchntCd=" + ld.mchntCd + "&shopId=" + ld.shopId;

            var mac = MacHelper.Mac(Config.termKey, str);

            Dictionary<string, object> headDic = new Dictionary<string, object>()
                {
                    { "appSn",Config.appSn },
                    { "cashierId",ld.cashierId },
                    { "mchntCd",ld.mchntCd },
                    { "shopId",ld.shopId },
                    { "channelType","01"},
                    { "sign",mac }
                };

           var uploadRet = JsonConvert.DeserializeObject<UploadOutput<List<CamAddGoodsItem>>>( request.UploadRequest(headDic, Config.url + "/orderCardRecognition.action", filePath));

            // Only this result code with non-null data counts as success. The items are then
            // resolved through the shared bound instance.
            if (uploadRet.resultCode == "000000" && uploadRet.data != null)
            {
                msg = "";
                return bound.getGoodsIdListByGoodsName(uploadRet.data);
            }

            // On failure, the server's message is passed out with an empty list.
            msg = uploadRet.resultMsg;
            return lst;
        }

        private static string getItem(string key)
        {
            // Single quotes in the key are doubled before it is placed in the SQL literal. A
            // missing row gives an empty string.
            object obj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + (key ?? "").Replace("'", "''") + "'");
            return null != obj ? obj.ToString() : "";
        }

        private void btn_setting_Click(object sender, EventArgs e)
        {
            this.Hide();
            isRunning = false;
            // Stops the device completely and clears videoSource, so ShowForm below runs
            // DiscoverCameras and picks up the camera chosen in the dialog.
            StopCamera();

            FrmSetCamera fsc = new FrmSetCamera(1);
            fsc.ShowDialog();

            ShowForm();
        }
    }
}
