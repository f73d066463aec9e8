// Stand-in for AForge.Video.DirectShow (not served; DirectShow is Windows only), written from its
// callers (017, 007, 009). There is no capture hardware behind it: every picture file in the
// program's "camera" folder is one device that shows that picture; with none there, one device
// draws a plain grey frame with the time. Frames come from a thread, ten a second.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString) { Name = name; MonikerString = monikerString; }
        public string Name { get; private set; }
        public string MonikerString { get; private set; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "camera");
            if (Directory.Exists(dir))
            {
                var exts = new[] { ".jpg", ".jpeg", ".png", ".bmp" };
                foreach (var file in Directory.GetFiles(dir).Where(f => exts.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f))
                    Add(new FilterInfo(Path.GetFileNameWithoutExtension(file), file));
            }
            if (Count == 0)
                Add(new FilterInfo("Camera", ""));
        }
    }

    public class VideoCapabilities
    {
        public VideoCapabilities(Size frameSize) { FrameSize = frameSize; }
        public Size FrameSize { get; private set; }
    }

    public class VideoCaptureDevice
    {
        private readonly string source;
        private Thread thread;
        private ManualResetEvent stopEvent;

        public event NewFrameEventHandler NewFrame;
        public event VideoSourceErrorEventHandler VideoSourceError;
        public event PlayingFinishedEventHandler PlayingFinished;

        /// <summary>
        /// monikerString: a picture file, or "" for the drawn frame.
        /// </summary>
        public VideoCaptureDevice(string monikerString)
        {
            source = monikerString;
            Size size = new Size(640, 480);
            if (File.Exists(source))
            {
                try
                {
                    using (var img = Image.FromFile(source)) size = img.Size;
                }
                catch { }
            }
            VideoCapabilities = new[] { new VideoCapabilities(size) };
        }

        public VideoCapabilities[] VideoCapabilities { get; private set; }

        /// <summary>
        /// Frames are delivered at this size; unset means the first capability.
        /// </summary>
        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning
        {
            get { return thread != null && thread.IsAlive; }
        }

        public void Start()
        {
            if (IsRunning) return;
            stopEvent = new ManualResetEvent(false);
            thread = new Thread(WorkerThread) { IsBackground = true, Name = "VideoCaptureDevice" };
            thread.Start();
        }

        public void SignalToStop()
        {
            if (thread != null) stopEvent.Set();
        }

        public void WaitForStop()
        {
            if (thread == null) return;
            thread.Join();
            thread = null;
            stopEvent.Close();
            stopEvent = null;
        }

        private void WorkerThread()
        {
            ReasonToFinishPlaying reason = ReasonToFinishPlaying.StoppedByUser;
            Size size = (VideoResolution ?? VideoCapabilities[0]).FrameSize;
            Image picture = null;
            try
            {
                if (source != "") picture = Image.FromFile(source);
                do
                {
                    using (var frame = new Bitmap(size.Width, size.Height))
                    {
                        using (var g = Graphics.FromImage(frame))
                        {
                            if (picture != null)
                            {
                                g.DrawImage(picture, 0, 0, size.Width, size.Height);
                            }
                            else
                            {
                                g.Clear(Color.Gray);
                                g.DrawString(DateTime.Now.ToString("HH:mm:ss.f"), SystemFonts.DefaultFont, Brushes.White, 10, 10);
                            }
                        }
                        NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                    }
                }
                while (!stopEvent.WaitOne(100));
            }
            catch (Exception ex)
            {
                reason = ReasonToFinishPlaying.VideoSourceError;
                VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs(ex.Message));
            }
            finally
            {
                picture?.Dispose();
            }
            PlayingFinished?.Invoke(this, reason);
        }
    }
}
