/*
 * Shows a borderless, circular, always-on-top camera preview and recognises one face at a time,
 * raising OnFaceSuccess with the matched OpenId. An AForge capture thread delivers frames to
 * VideoSource_NewFrame, which crops each to a centred square, shows it, and every eighth frame
 * stores a copy in lastFrameForDetect under frameLock. A background FaceDetectLoop takes that
 * copy, runs the ViewFaceCore detector under detectorLock and, for exactly one face, saves the
 * face crop and uploads it through SearchFaceAdvance. isRunning gates both the frame handler and
 * the loop: ShowForm sets it and restarts scanning, HideForm clears it, and StopCamera on closing
 * also releases the camera, buffered frames and detector.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.MealService.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ViewFaceCore;
using ViewFaceCore.Configs;
using ViewFaceCore.Core;
using ViewFaceCore.Model;
using LogManager = CashRegisterApp.Common.LogManager;

namespace CashRegisterApp
{
    /// <summary>
    /// Lives for the whole session: HideForm only hides it and stops scanning, while the camera and
    /// its regions stay set up until the form closes.
    /// </summary>
    public class FrmFace : Form
    {
        /// <summary>
        /// Filled by StartCamera; the configured cameraIndex selects from this list, and an
        /// out-of-range index throws inside StartCamera's try, which shows an error box.
        /// </summary>
        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoSource;
        private Bitmap currentFrame;
        private FaceDetector faceDetector;
        /// <summary>
        /// Counts frames since the last hand-off to detection; VideoSource_NewFrame resets it to 0
        /// after each hand-off, and ShowForm and StartCamera reset it too.
        /// </summary>
        private static int frameCount = 0;
        /// <summary>
        /// True while FaceDetectLoop is detecting or recognising a frame; VideoSource_NewFrame
        /// stores no new detection frame while it is set.
        /// </summary>
        private volatile bool scaning = false;
        /// <summary>
        /// Written from the UI thread and read by the capture and detection threads; clearing it
        /// makes the frame handler drop frames and ends FaceDetectLoop after its current pass.
        /// </summary>
        private volatile bool isRunning = false;
        /// <summary>
        /// Holds at most one pending frame for detection; written by the capture thread and taken
        /// by FaceDetectLoop, always under frameLock, and whoever replaces or takes it disposes the
        /// previous bitmap.
        /// </summary>
        private Bitmap lastFrameForDetect;

        // 连续识别冷却：缓存上次识别成功的 OpenId 和时间
        private string _lastRecognizedOpenId = null;

        // 冷却时间（秒），同一个人在此时间内不重复触发识别
        private const int RECOGNIZE_COOLDOWN_SECONDS = 5;

        // 识别并发控制：最多允许 2 个并发识别请求（含当前正在处理的），插入后+1，识别完成后-1
        private int _pendingRecognizeCount = 0;

        // 最大识别并发数
        private const int MAX_PENDING_RECOGNIZE = 2;

        private System.ComponentModel.IContainer components = null;
        private PictureBox previewPanel;

        // 识别成功后更新冷却时间
        private DateTime _lastRecognizedTime = DateTime.MinValue;
        /// <summary>
        /// Guards _lastRecognizedOpenId and _lastRecognizedTime together, so the cooldown check and
        /// its update in ProcessFaceRecognition cannot interleave with the reset in ShowForm.
        /// </summary>
        private readonly object _recognizeLock = new object();

        // 识别成功事件
        public delegate void FaceSuccessHandler(string openId);
        /// <summary>
        /// Raised on the detection thread, not the UI thread, so handlers that touch controls must
        /// marshal themselves.
        /// </summary>
        public event FaceSuccessHandler OnFaceSuccess;

        // 图像保存目录
        private string saveDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localimgs");
        /// <summary>
        /// Serialises access to lastFrameForDetect between the capture thread, the detection loop
        /// and StopCamera.
        /// </summary>
        private readonly object frameLock = new object();
        /// <summary>
        /// Keeps StopCamera from disposing faceDetector while FaceDetectLoop is inside Detect.
        /// </summary>
        private readonly object detectorLock = new object();
        public FrmFace()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            InitializeUI();

            LogManager.Log.OpenStatus(true);
            // 启动时清空上次残留的 faceTemp 图片
            Task.Run(() =>
            {
                // Deleting faceTemp on a background task removes face crops saved by
                // ProcessFaceRecognition in an earlier run; a failed delete is ignored and the
                // folder is recreated on the next save.
                string faceTempDir = Path.Combine(saveDirectory, "faceTemp");
                if (Directory.Exists(faceTempDir))
                {
                    try { Directory.Delete(faceTempDir, true); } catch { }
                }
            });
        }

        // 显示窗体, y为指定的Y坐标, size为指定的宽高（0表示使用默认尺寸）
        public void ShowForm(int y, int size)
        {
            // May be called from any thread; the call is queued to the UI thread and returns
            // before the form is shown.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ShowForm(y, size)));
                return;
            }

            // 如果指定了尺寸，应用到窗体
            if (size > 0)
            {
                // The form is made square and both clip regions are rebuilt so the circle matches
                // the new size, e.g. size 300 gives a 300-pixel-diameter circle.
                this.Width = size;
                this.Height = size;
                SetCircularRegion();
                SetCircularPreviewPanel();
            }

            // Horizontal centring always uses the primary screen; for a 1920-wide work area and a
            // 260-wide form centerX is (1920-260)/2 = 830, and a y of 0 or less gives a top margin
            // of 136.
            int centerX = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
            int topMargin = y > 0 ? y : 136;

            // 检查是否配置在第二屏显示
            string faceInfo = getItem("faceSetting");
            FaceSettingDto settingDto = new FaceSettingDto();
            if (!string.IsNullOrEmpty(faceInfo))
            {
                settingDto = JsonConvert.DeserializeObject<FaceSettingDto>(faceInfo);
            }

            // With secondScreenShow set, the first non-primary screen in Screen.AllScreens is
            // used; for one at X=1920 that is 1280 wide, the form's X is 1920 + (1280-260)/2 =
            // 2430 and its Y is that screen's top plus topMargin.
            if (settingDto.secondScreenShow)
            {
                // 尝试寻找第二个屏幕
                Screen[] screens = Screen.AllScreens;
                Screen secondScreen = null;
                for (int i = 0; i < screens.Length; i++)
                {
                    if (!screens[i].Primary)
                    {
                        secondScreen = screens[i];
                        break;
                    }
                }

                if (secondScreen != null)
                {
                    // 第二屏存在，计算第二屏水平居中
                    int secondScreenCenterX = secondScreen.Bounds.X + (secondScreen.Bounds.Width - this.Width) / 2;
                    int secondScreenCenterY = secondScreen.Bounds.Y + (topMargin > 0 ? topMargin : 136);
                    this.Location = new Point(secondScreenCenterX, secondScreenCenterY);
                }
                else
                {
                    // 如果第二屏不存在，回退到主屏显示
                    this.Location = new Point(centerX, topMargin);
                }
            }
            else
            {
                // 默认居中顶部显示（主屏）
                this.Location = new Point(centerX, topMargin);
            }

            this.TopMost = true;
            this.Show();
            this.BringToFront();
            LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", $"窗体已显示, Y={topMargin}, Size={this.Width}x{this.Height}");

            // 重置状态变量，防止第二次打开时被旧状态阻止
            isRunning = true;
            frameCount = 0;
            scaning = false;
            // Clearing the cooldown lets the same person be recognised right away after the form
            // is reopened.
            lock (_recognizeLock)
            {
                _lastRecognizedOpenId = null;
                _lastRecognizedTime = DateTime.MinValue;
            }
            // 启动摄像头
            bool cameraRunning = videoSource != null && videoSource.IsRunning;
            // If the camera is already running, StartCamera returns without restarting detection,
            // so ScanFace is called here to start a new loop after HideForm ended the old one; on
            // a fresh start StartCamera starts the loop itself.
            StartCamera();
            if (cameraRunning) ScanFace();
        }
        public void HideForm()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => HideForm()));
                return;
            }
            this.Hide();
            // Only stops the detection loop and frame handling; the camera keeps capturing and
            // StopCamera runs only when the form closes.
            isRunning = false;
        }
        /// <summary>
        /// Called once from the constructor after InitializeComponent, because the regions are
        /// sized from the designer's 260x260 layout.
        /// </summary>
        private void InitializeUI()
        {
            this.StartPosition = FormStartPosition.Manual;
            int centerX = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
            int topMargin = 60;
            this.Location = new Point(centerX, topMargin);
            this.FormBorderStyle = FormBorderStyle.None;

            // 设置窗体为圆形
            SetCircularRegion();

            // 设置预览面板
            previewPanel.BackColor = System.Drawing.Color.Black;
            previewPanel.SizeMode = PictureBoxSizeMode.Zoom;
            SetCircularPreviewPanel();
        }

        /// <summary>
        /// Clips the whole window to a circle whose diameter is the shorter side, so a non-square
        /// form shows a circle in its top-left corner.
        /// </summary>
        private void SetCircularRegion()
        {
            // 创建圆形区域
            int diameter = Math.Min(this.Width, this.Height);
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            path.AddEllipse(0, 0, diameter, diameter);
            this.Region = new Region(path);
        }

        /// <summary>
        /// The same clip applied to the docked PictureBox; it is skipped while the box has no size,
        /// since an empty ellipse would hide it entirely.
        /// </summary>
        private void SetCircularPreviewPanel()
        {
            // 设置预览面板为圆形
            if (previewPanel.Width > 0 && previewPanel.Height > 0)
            {
                int diameter = Math.Min(previewPanel.Width, previewPanel.Height);
                System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                path.AddEllipse(0, 0, diameter, diameter);
                previewPanel.Region = new Region(path);
            }
        }

        /// <summary>
        /// Keeps both circles in step with any size change, including the one ShowForm makes.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            SetCircularRegion();
            SetCircularPreviewPanel();
        }
        /// <summary>
        /// Does nothing if the current source is already running; otherwise builds a new capture
        /// device, resets scan state, subscribes the frame handler, starts capture and starts the
        /// detection loop.
        /// </summary>
        private void StartCamera()
        {
            if (videoSource != null && videoSource.IsRunning)
            {
                
                return;
            }

            try
            {
                // Without a stored faceSetting entry the defaults of a new FaceSettingDto are
                // used, including its cameraIndex.
                string faceInfo = getItem("faceSetting");
                FaceSettingDto settingDto = new FaceSettingDto();
                if (!string.IsNullOrEmpty(faceInfo))
                {
                    settingDto = JsonConvert.DeserializeObject<FaceSettingDto>(faceInfo);
                }
                // 获取可用摄像头列表
                videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                // With no camera the method returns before assigning videoSource, so no detection
                // loop is started.
                if (videoDevices.Count == 0)
                {
                    MessageBox.Show(RenriTecConfig.zh("没有找到摄像头设备，请连接摄像头后重试。"),RenriTecConfig.zh("摄像头错误") , MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // 使用配置中指定的摄像头
                videoSource = new VideoCaptureDevice(videoDevices[settingDto.cameraIndex].MonikerString);

                if (videoSource.VideoCapabilities.Length > 0)
                {
                    var vc = videoSource.VideoCapabilities[0];
                }

                // 在启动摄像头前重置状态
                isRunning = true;
                // Reset here as well as in ShowForm, because the constructor's caller may start
                // the camera by other paths in ShowForm only.
                frameCount = 0;
                scaning = false;

                // 订阅帧产生事件
                videoSource.NewFrame += VideoSource_NewFrame;

                // Start returns at once; frames then arrive on the device's own thread through
                // VideoSource_NewFrame.
                videoSource.Start();
                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", $"摄像头已启动，开始初始化人脸检测器");

                // 启动人脸检测循环
                ScanFace();
            }
            catch (Exception ex)
            {
                MessageBox.Show("启动摄像头失败: " + ex.Message, RenriTecConfig.zh("摄像头错误"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", $"启动摄像头失败: {ex.Message}{ex.StackTrace}");
            }
        }

        // 在后台初始化 FaceDetector
        private void ScanFace()
        {
            // Detector creation and the endless loop both run on a thread-pool thread so the UI
            // thread never blocks on model loading or detection.
            Task.Run(() =>
            {
                try
                {
                    // The detector is created lazily and kept across hide/show cycles; only
                    // StopCamera disposes it and sets it back to null.
                    if (faceDetector == null)
                    {
                        faceDetector = new FaceDetector(null);
                        LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", "人脸检测器初始化完成");
                    }

                    // 启动检测循环
                    FaceDetectLoop();
                }
                catch (Exception ex)
                {
                    LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", $"人脸检测器初始化失败: {ex.Message}");
                }
            });
        }


        /// <summary>
        /// Runs on the capture thread for every frame. Each frame is cloned, cropped to a square,
        /// offered to detection every eighth frame and then passed to the preview, which takes
        /// ownership of it.
        /// </summary>
        private void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // 如果窗体已关闭，不再处理帧
            if (!isRunning)
                return;

            try
            {
                // 优化内存管理，复制Frame
                Bitmap originalFrame = (Bitmap)eventArgs.Frame.Clone();

                // 裁剪为 1:1 的正方形（保证画面完整，以短边为基准）
                Bitmap frame = CropCenterSquare(originalFrame);
                // The clone is only needed as crop input, so it is released as soon as the square
                // copy exists.
                originalFrame.Dispose();

                // The hand-off happens when the count is a multiple of 8 and no scan is running;
                // at 30 frames per second that is at most about 3.75 frames per second, and a
                // frame that arrives during a scan makes the next hand-off wait for the next
                // multiple of 8.
                frameCount++;

                // 降低识别频率：每 8 帧才提交一帧用于检测
                if (frameCount % 8 == 0 && !scaning && faceDetector != null)
                {
                    // An older frame that detection never picked up is discarded here, so
                    // detection always sees the newest frame rather than a queue.
                    lock (frameLock)
                    {
                        // 释放旧的检测帧
                        lastFrameForDetect?.Dispose();
                        // 复制新帧供检测线程使用
                        lastFrameForDetect = (Bitmap)frame.Clone();
                    }
                    // Restarting the count from 0 spaces the next hand-off a full eight frames
                    // after this one.
                    frameCount = 0;
                }

                // 更新预览窗口
                UpdatePreviewImage(frame);
            }
            catch (Exception ex)
            {
                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", $"帧处理异常: {ex.Message}");
            }
        }

        // 裁剪为 1:1 正方形（以短边为基准，中心裁剪）
        private Bitmap CropCenterSquare(Bitmap source)
        {
            // Returns a new 24-bit bitmap the caller owns; on any drawing error it returns null
            // rather than throwing.
            if (source == null) return null;
            try
            {
                int w = source.Width;
                int h = source.Height;
                // For a 640x480 frame the square is 480 pixels and the crop starts at x =
                // (640-480)/2 = 80, y = 0, so only the sides are trimmed.
                int size = Math.Min(w, h); // 取短边作为正方形边长

                int x = (w - size) / 2;    // 从水平中心开始裁剪
                int y = (h - size) / 2;    // 从垂直中心开始裁剪

                Rectangle cropRect = new Rectangle(x, y, size, size);
                Bitmap cropped = new Bitmap(size, size, PixelFormat.Format24bppRgb);

                using (Graphics g = Graphics.FromImage(cropped))
                {
                    g.DrawImage(source, new Rectangle(0, 0, size, size), cropRect, GraphicsUnit.Pixel);
                }
                return cropped;
            }
            catch
            {
                return null;
            }
        }

        // 在UI线程更新预览图像
        private void UpdatePreviewImage(Bitmap newFrame)
        {
            // 若窗体已关闭或 pictureBox 已释放，直接释放帧后返回
            if (IsDisposed || previewPanel.IsDisposed)
            {
                newFrame?.Dispose();
                return;
            }

            try
            {
                // The bitmap is carried into the queued call, so ownership passes to the UI thread
                // and this thread must not touch it after queuing.
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => UpdatePreviewImage(newFrame)));
                    return;
                }

                // 显示新的图像，尝试释放旧的图像
                Image oldImage = previewPanel.Image;
                // The old image is disposed only after the PictureBox holds the new one, so the
                // control never paints a disposed bitmap.
                previewPanel.Image = newFrame;
                oldImage?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                // 过程中对象被释放，释放帧跳过
                newFrame?.Dispose();
            }
        }

        // 人脸检测优化
        private void FaceDetectLoop()
        {
            // Runs on a background thread until isRunning is cleared; each pass either handles one
            // frame or sleeps 100 ms when none is pending.
            while (isRunning)
            {
                try
                {
                    // 获取一帧用于检测
                    Bitmap detectFrame = null;
                    // The stored frame is cloned and then released inside the lock, leaving the
                    // slot empty so the capture thread can store the next frame without waiting
                    // for detection.
                    lock (frameLock)
                    {
                        if (lastFrameForDetect != null)
                        {
                            // 克隆一份用于检测
                            detectFrame = (Bitmap)lastFrameForDetect.Clone();
                            // 释放原始帧
                            lastFrameForDetect.Dispose();
                            lastFrameForDetect = null;
                        }
                    }

                    // A frame taken while another scan is still marked as running is not disposed
                    // in this branch before the loop sleeps.
                    if (detectFrame != null && !scaning && faceDetector != null)
                    {
                        // Set for the whole detect-and-recognise pass, including the network
                        // upload, so the capture thread stops offering frames until the pass ends.
                        scaning = true;
                        try
                        {
                            // 简化处理，一次只处理一个人脸
                            if (detectFrame.Width > 0 && detectFrame.Height > 0)
                            {
                                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", $"开始检测人脸, 图像尺寸: {detectFrame.Width}x{detectFrame.Height}");
                                FaceInfo[] faces;
                                // faceDetector may have been set to null by StopCamera, in which
                                // case an empty result is used and the frame is treated as having
                                // no face.
                                lock (detectorLock)
                                {
                                    faces = faceDetector?.Detect(detectFrame) ?? new FaceInfo[0];
                                }
                                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", $"检测到人脸数量: {faces.Length}");

                                // Only a frame with exactly one face is recognised; zero or
                                // several faces skip recognition for this frame.
                                if (faces.Length == 1)
                                {
                                    // ProcessFaceRecognition runs synchronously on this same
                                    // thread, and the counter is raised before the call and
                                    // lowered in finally, so it returns to its previous value
                                    // after each pass.
                                    if (_pendingRecognizeCount >= MAX_PENDING_RECOGNIZE)
                                    {
                                        // 超过最大并发数，跳过本次子帧，不进入识别流程
                                        detectFrame?.Dispose();
                                        detectFrame = null;
                                    }
                                    else
                                    {
                                        // 未超过并发数：直接进入识别流程
                                        Interlocked.Increment(ref _pendingRecognizeCount);
                                        FaceInfo face = faces[0];
                                        Bitmap captured = detectFrame;
                                        // Clearing the local hands disposal to the finally below,
                                        // so the catch further out cannot dispose the same bitmap
                                        // a second time.
                                        detectFrame = null; // 已转交给识别逻辑，避免 finally 块重复 Dispose
                                        try
                                        {
                                            ProcessFaceRecognition(captured, face);
                                        }
                                        catch (Exception e)
                                        {
                                            LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", $"人脸识别处理异常: {e.Message}");
                                        }
                                        finally
                                        {
                                            captured?.Dispose();
                                            Interlocked.Decrement(ref _pendingRecognizeCount);
                                        }
                                    }
                                }
                                else
                                {
                                    // 未检测到人脸或多个人脸，释放帧
                                    detectFrame.Dispose();
                                    detectFrame = null;
                                }
                            }
                            else
                            {
                                // 图像尺寸无效，释放帧
                                detectFrame.Dispose();
                                detectFrame = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", $"人脸检测异常: {ex.GetType().Name} - {ex.Message}");
                            // 异常时确保释放帧
                            detectFrame?.Dispose();
                            detectFrame = null;
                        }
                        finally
                        {
                            // Cleared in finally so a detection exception cannot leave the capture
                            // thread permanently blocked from offering frames.
                            scaning = false;
                        }
                    }
                    else
                    {
                        // 避免忙等待
                        System.Threading.Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", $"人脸检测循环异常: {ex.Message}");
                    // An unexpected error ends only this pass; the loop waits 100 ms and continues
                    // while isRunning is set.
                    scaning = false;
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
        
        // 处理人脸识别（独立方法）
        private void ProcessFaceRecognition(Bitmap frame, FaceInfo face)
        {
            // Saves the face crop as a file because SearchFaceAdvance uploads from a path; the
            // caller still owns and disposes frame, and every failure is logged rather than
            // thrown.
            try
            {
                // 保存图像
                string saveFileName = Path.Combine(saveDirectory, "faceTemp", $"{Guid.NewGuid()}.jpg");
                string saveDir = Path.GetDirectoryName(saveFileName);
                if (!Directory.Exists(saveDir))
                {
                    Directory.CreateDirectory(saveDir);
                }

                // 裁剪人脸区域
                FaceRect faceRect = face.Location;
                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", $"人脸位置: X={faceRect.X}, Y={faceRect.Y}, Width={faceRect.Width}, Height={faceRect.Height}");
                // The detector's face box is used as is; CropImageClone returns null for a
                // zero-sized box, which ends in the failed-crop log entry.
                Rectangle cropRect = new Rectangle(faceRect.X, faceRect.Y, faceRect.Width, faceRect.Height);
                // 使用更高效的图像裁剪方法
                Bitmap faceImage = CropImageClone(frame, cropRect);

                if (faceImage != null)
                {
                    using (faceImage)
                    {
                        // The crop is disposed right after saving; only the file on disk is passed
                        // on, and it remains there until the constructor clears faceTemp at the
                        // next start.
                        faceImage.Save(saveFileName);
                    }
                    LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", $"人脸图像已保存到: {saveFileName}");

                    
                    // SearchFaceAdvance reports success through an empty message, so both the
                    // message and the OpenId are checked before treating the result as a match.
                    string openId = SearchFaceAdvance(saveFileName, out string message);
                    LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", "人脸识别结果: " + message);
                    // 识别成功
                    if (string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(openId))
                    {
                        // Cooldown example: a match for A at 0 s is pushed; A again at 3 s is
                        // skipped; A at 6 s is pushed; B at 1 s would be pushed and become the new
                        // last match.
                        lock (_recognizeLock)
                        {
                            // 识别到同一个人，且在冷却期内（默认 5 秒），跳过推送
                            if (openId == _lastRecognizedOpenId &&
                                (DateTime.Now - _lastRecognizedTime).TotalSeconds < RECOGNIZE_COOLDOWN_SECONDS)
                            {
                                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", $"识别到会员OpenId: {openId}, 冷却期内跳过重复推送");
                                return;
                            }
                            // 更新冷却状态
                            _lastRecognizedOpenId = openId;
                            // The time is updated only when a match is pushed, so a skipped repeat
                            // does not extend the cooldown.
                            _lastRecognizedTime = DateTime.Now;
                        }
                        
                        LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", $"识别到会员OpenId: {openId}, 准备通知主程序");
                        // 通知主窗体识别成功
                        OnFaceSuccess?.Invoke(openId);
                    }
                }
                else
                {
                    LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", "裁剪人脸图像失败");
                }
            }
            catch (Exception ex)
            {
                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", $"人脸识别处理异常: {ex.Message}");
            }
        }
        
        // 创建帧的优化副本
        public static Bitmap CropImageClone(Bitmap source, Rectangle cropArea)
        {
            // Draws the cropArea part of source onto a new 24-bit bitmap the same size as the area
            // and returns it; any exception, such as a zero width or height, returns null.
            try
            {
                Bitmap cropped = new Bitmap(cropArea.Width, cropArea.Height, PixelFormat.Format24bppRgb);
                using (Graphics g = Graphics.FromImage(cropped))
                {
                    g.DrawImage(source, new Rectangle(0, 0, cropArea.Width, cropArea.Height),
                        cropArea, GraphicsUnit.Pixel);
                }
                return cropped;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs only from FormClosing. Order matters: isRunning is cleared first so the loop and
        /// frame handler stop, the handler is unsubscribed before stopping, and the detector is
        /// disposed last under its lock.
        /// </summary>
        private void StopCamera()
        {
            try
            {
                isRunning = false;
                if (videoSource != null)
                {
                    // 停止摄像头
                    videoSource.NewFrame -= VideoSource_NewFrame;
                    // WaitForStop blocks until the capture thread has ended, so no frame handler
                    // is still running when the buffers below are released.
                    if (videoSource.IsRunning)
                    {
                        videoSource.SignalToStop();
                        videoSource.WaitForStop();
                    }
                    videoSource = null;
                    LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face", "摄像头已停止");
                }
                // 释放资源
                lock (frameLock)
                {
                    // A frame stored but never taken by the loop would otherwise stay allocated.
                    lastFrameForDetect?.Dispose();
                    lastFrameForDetect = null;
                }
                ClearPreviewImage();
                if (currentFrame != null)
                {
                    currentFrame.Dispose();
                    currentFrame = null;
                }
                // Taking detectorLock waits out any Detect call in progress before the native
                // detector is disposed.
                lock (detectorLock)
                {
                    if (faceDetector != null)
                    {
                        faceDetector.Dispose();
                        faceDetector = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log.Write(LogManager.LogType.Camera, "Camera Face Error", $"停止摄像头失败: {ex.Message}");
            }
        }

        // 清除预览图像
        private void ClearPreviewImage()
        {
            // Same queuing and ownership pattern as UpdatePreviewImage; the displayed bitmap is
            // disposed after the control lets go of it.
            if (IsDisposed || previewPanel.IsDisposed) return;
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => ClearPreviewImage()));
                    return;
                }

                Image oldImage = previewPanel.Image;
                previewPanel.Image = null;
                oldImage?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                // 已释放则忽略
            }
        }

        // 高级人脸搜索：返回 openId（成功时）或错误描述（失败时）
        public static string SearchFaceAdvance(string filePath, out string msg)
        {

            // Both a cached login and Config.termKey are needed for signing; if either is missing
            // the message is returned as both message and result, so the caller sees a non-empty
            // message and does not treat it as a match.
            string loginInfo = getItem("cache_login");
            if (string.IsNullOrEmpty(loginInfo))
            {
                msg = RenriTecConfig.zh("请重新登录");
                return msg;
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                msg = RenriTecConfig.zh("请重新登录");
                return msg;
            }
            LoginInfo info = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
            Request request = new Request();

            // The signed query lists the keys in alphabetical order, with channelType fixed at
            // "01", and the dictionary below sends the same values plus the resulting sign.
            var query = "appSn=" + Config.appSn + "&cashierId=" + info.cashierId + "&channelType=01&mchntCd=" + info.mchntCd + "&shopId=" + info.shopId;

            // The MAC over the query is computed with the terminal key and sent as the sign field.
            string sign = MacHelper.Mac(Config.termKey, query);
            Dictionary<string, object> dictionary = new Dictionary<string, object>()
            {
                { "appSn", Config.appSn },
                { "cashierId", info.cashierId },
                { "mchntCd", info.mchntCd },
                { "shopId", info.shopId },
                { "channelType", "01" },
                { "sign", sign }
            };

            // Sends the form fields and the image file to searchFaceAdvance.action; network or
            // JSON exceptions are not caught here and reach the caller, which logs them.
            string result = request.UploadRequest(dictionary, Config.url + "searchFaceAdvance.action", filePath);
            UploadOutput<SearchFaceInfo> searchFace = JsonConvert.DeserializeObject<UploadOutput<SearchFaceInfo>>(result);
            // Success needs result code "000000" and a data object; bestMatchOpenId is then
            // returned with an empty message, even if it is itself empty.
            if (searchFace.resultCode == "000000" && searchFace.data != null)
            {
                msg = "";
                return searchFace.data.bestMatchOpenId;
            }
            else
            {
                // On failure the server's resultMsg is returned both through msg and as the return
                // value.
                msg = searchFace.resultMsg;
                return searchFace.resultMsg;
            }
        }

        /// <summary>
        /// JSON envelope of the upload response; resultCode and data decide success in
        /// SearchFaceAdvance.
        /// </summary>
        public class UploadOutput<T>
        {
            public T data { get; set; }
            public string resultCode { get; set; }
            public string resultMsg { get; set; }
            public string logId { get; set; }
        }

        /// <summary>
        /// The data payload of a face search; only the best matching OpenId is read.
        /// </summary>
        public class SearchFaceInfo
        {
            public string bestMatchOpenId { get; set; }
        }
        
        /// <summary>
        /// Reads a value from the t_saas_cache key/value table, doubling single quotes in the key;
        /// returns an empty string when there is no row, so callers test with IsNullOrEmpty.
        /// </summary>
        private static string getItem(string key)
        {
            // ExecuteScalar yields null when no row matches, which becomes the empty string below.
            object obj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + (key ?? "").Replace("'", "''") + "'");
            if (obj != null)
            {
                return obj.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Wired up in InitializeComponent; closing the form is the only path that releases the
        /// camera and the detector.
        /// </summary>
        private void FrmFace_FormClosing(object sender, FormClosingEventArgs e)
        {
            isRunning = false;
            StopCamera(); // 停止摄像头
        }

        /// <summary>
        /// Disposes designer components only; camera and detector cleanup runs in
        /// FrmFace_FormClosing.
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
        /// Designer layout: a 260x260 borderless form holding one docked PictureBox; InitializeUI
        /// later sets the manual position and the circular clip.
        /// </summary>
        private void InitializeComponent()
        {
            this.previewPanel = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.previewPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // previewPanel
            // 
            this.previewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.previewPanel.Location = new System.Drawing.Point(0, 0);
            this.previewPanel.Name = "previewPanel";
            this.previewPanel.Size = new System.Drawing.Size(260, 260);
            this.previewPanel.TabIndex = 0;
            this.previewPanel.TabStop = false;
            // 
            // FrmFace
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(260, 260);
            this.Controls.Add(this.previewPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmFace";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = RenriTecConfig.zh("人脸识别");
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmFace_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.previewPanel)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
