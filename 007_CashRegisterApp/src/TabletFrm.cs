/*
 * Borderless topmost pad that records mouse strokes as point lists and paints them as black
 * round-capped lines. Pen-down stops the idle timer and pen-up restarts it. If 800 ms pass with no
 * new pen-down, the tick renders all strokes onto a white bitmap of the client size, clears the
 * pad and raises OnTablet with the PNG as base64. ShowFrm with bounds places or hides the pad; the
 * parameterless ShowFrm only reshows it after a valid placement.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace CashRegisterApp
{
    /// <summary>
    /// 手写板：页面用 tabletShow 把它放在页面的手写区域上（ShowFrm(l,t,w,h)）。笔画停顿后把写下的
    /// 内容作为 PNG（base64）交给页面：OnTablet("ink", base64)，然后清空等待下一次书写。
    /// </summary>
    public class TabletFrm : Form
    {
        public delegate void TabletHandler(string type, string msg);

        public event TabletHandler OnTablet;

        /// <summary>
        /// Holds all strokes since the last clear. stroke points at the last one while a button is
        /// held and is null otherwise.
        /// </summary>
        private readonly List<List<Point>> strokes = new List<List<Point>>();
        private List<Point> stroke;
        private Timer idleTimer;
        // 页面放置过手写区域后，主窗体还原时才重新显示
        private bool placed;

        public TabletFrm()
        {
            InitializeComponent();
        }

        public void ShowFrm()
        {
            if (placed)
            {
                Show();
            }
        }

        public void ShowFrm(int l, int t, int w, int h)
        {
            // A zero or negative width or height counts as removing the pad, so a later
            // parameterless ShowFrm keeps it hidden.
            placed = w > 0 && h > 0;
            ClearInk();
            if (!placed)
            {
                HideFrm();
                return;
            }
            Bounds = new Rectangle(l, t, w, h);
            Show();
        }

        public void HideFrm()
        {
            // Stopping the timer keeps a pending pen-up from emitting ink while hidden; the
            // strokes stay until the next clear.
            idleTimer.Stop();
            Hide();
        }

        private void ClearInk()
        {
            stroke = null;
            strokes.Clear();
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            idleTimer.Stop();
            // Any button starts a stroke, but OnMouseMove only extends it while the left button is
            // down.
            stroke = new List<Point> { e.Location };
            strokes.Add(stroke);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (stroke != null && e.Button == MouseButtons.Left)
            {
                stroke.Add(e.Location);
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            stroke = null;
            idleTimer.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawInk(e.Graphics);
        }

        private void DrawInk(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(Color.Black, 4) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                foreach (List<Point> s in strokes)
                {
                    // DrawLines needs at least two points, so a single click is drawn as a 4 px
                    // dot centred on it.
                    if (s.Count > 1)
                        g.DrawLines(pen, s.ToArray());
                    else
                        g.FillEllipse(Brushes.Black, s[0].X - 2, s[0].Y - 2, 4, 4);
                }
            }
        }

        /// <summary>
        /// 停笔一段时间：把笔迹交给页面
        /// </summary>
        private void idleTimer_Tick(object sender, EventArgs e)
        {
            // The timer repeats, so it is stopped here to fire once per pause.
            idleTimer.Stop();
            if (strokes.Count == 0)
                return;
            string ink;
            using (Bitmap bmp = new Bitmap(ClientSize.Width, ClientSize.Height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    DrawInk(g);
                }
                using (MemoryStream ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    ink = Convert.ToBase64String(ms.ToArray());
                }
            }
            // Cleared before raising the event, so a handler sees an empty pad and new strokes
            // start a fresh image.
            ClearInk();
            OnTablet?.Invoke("ink", ink);
        }

        private void InitializeComponent()
        {
            this.idleTimer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // idleTimer
            // 
            this.idleTimer.Interval = 800;
            this.idleTimer.Tick += new System.EventHandler(this.idleTimer_Tick);
            // 
            // TabletFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(300, 200);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "TabletFrm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
