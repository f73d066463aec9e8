/*
 * A small top-most window. While it is shown, a background thread calls
 * FoodAiHelper.CallWmAutoDetect about every 100 ms. Each successful call fills a BGR buffer that
 * becomes a bitmap. Detected boxes are drawn on a copy for the preview, and the unmarked frame is
 * kept in lastFrame for MissAiGoods. Results reach OnFoodAiSuccess once per new non-empty
 * sessionId. HideFrm clears running. ShowFrm starts a thread only when running is false. A user
 * close just hides the window and tells the page through setFoodAiShowState(false).
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity.FoodAi;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.ThirdPackage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace CashRegisterApp
{
    /// <summary>
    /// 食物AI（元芒SDK）识别窗口：显示时循环调用 FoodAiHelper.CallWmAutoDetect，SDK 把当前画面以 BGR
    /// 写入缓冲区，识别到的菜品在画面上标出；每个新的识别会话通过 OnFoodAiSuccess 交给页面。
    /// SDK 未初始化时（ThirdPackageMng.InitSdk 未成功）只等待。
    /// </summary>
    public class FoodAi : Form
    {
        public delegate void FoodAiSuccessHandler(YuanMangAiResultInfo dto);

        public event FoodAiSuccessHandler OnFoodAiSuccess;

        private readonly HtmlEventBound.Components.HtmlEventBound bound;
        private PictureBox picPreview;
        private Thread worker;
        private volatile bool running;
        /// <summary>
        /// Controls drawing only: detection and OnFoodAiSuccess continue when this is false.
        /// </summary>
        private volatile bool livePreview = true;
        /// <summary>
        /// A later frame with the same session id is not reported again.
        /// </summary>
        private string lastSessionId = "";
        /// <summary>
        /// Replaced by the worker thread and read by MissAiGoods, so both access it under
        /// frameLock.
        /// </summary>
        private Bitmap lastFrame;
        private readonly object frameLock = new object();

        public FoodAi(HtmlEventBound.Components.HtmlEventBound htmlEventBound)
        {
            bound = htmlEventBound;
            InitializeComponent();
        }

        public void ShowFrm()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Places the window at the bottom-right corner of the primary screen's working area.
            Location = new Point(area.Right - Width, area.Bottom - Height);
            Show();
            BringToFront();
            if (running)
                return;
            running = true;
            worker = new Thread(DetectLoop) { IsBackground = true, Name = "FoodAi" };
            worker.Start();
        }

        public void HideFrm()
        {
            running = false;
            Hide();
        }

        /// <summary>
        /// 页面标记了一个漏识别的菜品（t_saas_miss_ai_goods.id）：保存当时的画面 localimgs\AiMiss\{id}.jpg
        /// </summary>
        public void MissAiGoods(int id)
        {
            // Ids of 0 or below are ignored, and nothing is saved before the first frame arrives.
            // Saving the same id again replaces the earlier image.
            if (id <= 0)
                return;
            try
            {
                lock (frameLock)
                {
                    if (lastFrame == null)
                        return;
                    string dir = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localimgs"), "AiMiss");
                    Directory.CreateDirectory(dir);
                    lastFrame.Save(Path.Combine(dir, id + ".jpg"), ImageFormat.Jpeg);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.智能餐盘, "FoodAi.MissAiGoods", ex.Message);
            }
        }

        /// <summary>
        /// 收银端控制是否显示实时画面（识别照常进行）
        /// </summary>
        public void SetAiLivePreview(bool show)
        {
            livePreview = show;
            // ShowImage(null) disposes the image currently shown and leaves the preview empty.
            if (!show)
                ShowImage(null);
        }

        private void DetectLoop()
        {
            // Allocated once and reused by every call. Its size is WIDTH × HEIGHT × 3 bytes, one
            // byte per BGR channel.
            byte[] buffer = new byte[BGRImageConverter.WIDTH * BGRImageConverter.HEIGHT * 3];
            while (running)
            {
                try
                {
                    YuanMangAiOutput output;
                    string sessionId;
                    int state;
                    int ret = FoodAiHelper.CallWmAutoDetect(buffer, out output, out sessionId, out state);
                    if (ret != 0)
                    {
                        // -1 SDK 未初始化，其它为 SDK 错误码
                        Thread.Sleep(1000);
                        continue;
                    }
                    Bitmap frame = BGRImageConverter.ConvertBGRToBitmap(buffer);
                    YuanMangAiResultInfo info = new YuanMangAiResultInfo { sessionId = sessionId };
                    List<MultiMarker.MarkInfo> markers = new List<MultiMarker.MarkInfo>();
                    // The loop reads up to the smaller of output.value and the array length. For
                    // example, value 5 with 3 entries reads 3.
                    for (int i = 0; output.locts != null && i < output.value && i < output.locts.Length; i++)
                    {
                        YuanMangAiResult r = output.locts[i];
                        // Trailing NUL characters are trimmed, and a null label becomes empty.
                        string name = (r.lable_name ?? "").TrimEnd('\0');
                        // index is 1-based, following the order of the SDK's entries.
                        info.result.Add(new YuanMangAiResultOutput { ordinal = r.ordinal, prob = r.prob, status = r.status, x = r.x, y = r.y, w = r.w, h = r.h, lable_name = name, index = i + 1 });
                        markers.Add(new MultiMarker.MarkInfo { Rectangle = new Rectangle(r.x, r.y, r.w, r.h), Label = name, Color = Color.LimeGreen });
                    }
                    if (livePreview)
                    {
                        Bitmap marked = MultiMarker.DrawMultipleMarkers(frame, markers);
                        // If the helper returned frame itself, a clone is shown instead. frame is
                        // stored in lastFrame, and the picture box disposes each image it
                        // replaces.
                        ShowImage(marked == frame ? (Bitmap)frame.Clone() : marked);
                    }
                    lock (frameLock)
                    {
                        // The previous frame is disposed before being replaced. No one else holds
                        // it, because the preview got its own bitmap.
                        lastFrame?.Dispose();
                        lastFrame = frame;
                    }
                    // Empty results and a missing sessionId never fire the event and leave
                    // lastSessionId unchanged.
                    if (info.result.Count > 0 && !string.IsNullOrEmpty(sessionId) && sessionId != lastSessionId)
                    {
                        lastSessionId = sessionId;
                        OnFoodAiSuccess?.Invoke(info);
                    }
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.智能餐盘, "FoodAi.DetectLoop", ex.Message + ex.StackTrace);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Takes ownership of image. If the form cannot show it, the image is disposed. Otherwise
        /// it replaces the picture box image and the old image is disposed. From the worker thread
        /// it re-posts itself to the UI thread with BeginInvoke.
        /// </summary>
        private void ShowImage(Bitmap image)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                image?.Dispose();
                return;
            }
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action(() => ShowImage(image)));
                }
                catch (InvalidOperationException)
                {
                    image?.Dispose();
                }
                return;
            }
            Image old = picPreview.Image;
            picPreview.Image = image;
            old?.Dispose();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // 用户关闭只隐藏，页面的显示状态同步为关闭
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and its handle, so ShowFrm can show it again. Other
                // close reasons close it normally.
                e.Cancel = true;
                HideFrm();
                bound.setFoodAiShowState(false);
            }
            base.OnFormClosing(e);
        }

        private void InitializeComponent()
        {
            this.picPreview = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // picPreview
            // 
            this.picPreview.BackColor = System.Drawing.Color.Black;
            this.picPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picPreview.Name = "picPreview";
            this.picPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picPreview.TabStop = false;
            // 
            // FoodAi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 360);
            this.Controls.Add(this.picPreview);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FoodAi";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = RenriTecConfig.zh("食物AI识别");
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
