/*
 * A borderless WinForms window for managing tills. It lists the till devices held by DeviceMng,
 * lets the user add or delete a till or set this machine as the main one, and shows per-table
 * operation logs for a chosen time range. OnLoad initialises the SQLite stores, loads the device
 * list, builds one UCDevice row per device, starts the background threads through ThreadMng, wires
 * title-bar dragging and sets the label texts. After load, the 5-second timer and the WndProc
 * message rebuild the rows from DeviceMng state. The two tab buttons switch between pnl_Device and
 * pnl_Record. StartLog and watch_Changed keep the log switch and Config flags in step with
 * saas_cfg.ini.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CashRegisterAppMealService;
using System.Threading;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.LogManager;
using System.Net.Sockets;
using CashRegisterApp.Common.NetWork;
using Fleck;

namespace CashRegisterAppMealService
{
    public partial class CashRegisterAppMealService : Form
    {
        /// <summary>
        /// Set only at the end of OnLoad, so VisibleChanged events raised before loading finishes
        /// only record visibility in ThreadMng.FrmShow and skip the IP refresh and row updates.
        /// </summary>
        private bool _formLoaded = false;

        #region Init

        /// <summary>
        /// With hide true the form is moved off-screen to the left (Left = -Width, e.g. -800 for
        /// the 800-wide client) and hidden. Otherwise it leaves the designer's Minimized state and
        /// is centred on the primary screen; on 1920x1080 that gives Left = (1920-800)/2 = 560 and
        /// Top = (1080-600)/2 = 240.
        /// </summary>
        public CashRegisterAppMealService(bool hide)
        {
            InitializeComponent();

            //双缓冲
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            UpdateStyles();

            if (hide)
            {
                this.Left = 0 - this.Width;
                this.Hide();
            }
            else
            {
                this.WindowState = FormWindowState.Normal;
                this.Left = (Screen.PrimaryScreen.Bounds.Width - this.Width) / 2;
                this.Top = (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2;
                this.TopMost = true;
            }
        }
        protected override void OnLoad(EventArgs e)
        {
            //初始化数据库
            SqliteAccessMeal.Init();
            SqliteAccess.Init();
            SqliteAccessPrinter.Init();
            SqliteAccessOrder.Init();

            // ReadFromDB must run before InitDevices, because InitDevices builds its rows from
            // DeviceMng.devices.ips.
            DeviceMng.ReadFromDB();
            DeviceMng.RefreshLocalIp();
            //显示收银机状态
            InitDevices();

            //处理线程
            InitThreads();

            //收银机可移动
            FormMovableEvent();

            //初始化Label
            this.labKDS.Text = MealCacheData.GetItem("labKDS");
            // labKDS's text matters later: Uc_OnUnitEvent compares it with "[副机]KDS服务未启动" to
            // decide whether to poll the KDS service.
            this.lab_title.Text = MealCacheData.GetItem("lab_title");

            _formLoaded = true;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // 0x8001 is WM_APP + 1 (Program's WM_SHOWME); on this message the form reloads the till
            // list, centres itself, comes to the front and opens the till tab.
            if (m.Msg == 0x8001)
            {
                DeviceMng.ReadFromDB();
                InitDevices();

                //显示窗口
                this.WindowState = FormWindowState.Normal;
                this.Left = (Screen.PrimaryScreen.Bounds.Width - this.Width) / 2;
                this.Top = (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2;
                this.TopMost = true;
                this.Show();

                // The null arguments are harmless here, since the handler only recolours the tabs
                // and switches panels.
                btn_Device_Click(null, null);
            }
        }

        #endregion

        #region Event

        private void timer_refresh_Tick(object sender, EventArgs e)
        {
            // Rows are rebuilt every 5000 ms only while the form is visible, so a hidden form does
            // no UI work.
            if (this.Visible)
            {
                //刷新数据
                InitDevices();
            }
        }

        //显示收银机状态

        private void btn_Device_Click(object sender, EventArgs e)
        {
            // The selected tab gets the lighter grey with orange text and the other tab gets
            // darker grey with white text; btn_Log_Click mirrors this.
            this.btn_Device.BackColor = Color.FromArgb(150, 150, 150);
            this.btn_Device.ForeColor = Color.FromArgb(254, 172, 24);
            this.btn_Log.BackColor = Color.FromArgb(125, 125, 125);
            this.btn_Log.ForeColor = Color.White;

            this.pnl_Device.Visible = true;
            this.pnl_Record.Visible = false;
        }

        //查看操作记录

        private void btn_Log_Click(object sender, EventArgs e)
        {
            this.btn_Log.BackColor = Color.FromArgb(150, 150, 150);
            this.btn_Log.ForeColor = Color.FromArgb(254, 172, 24);
            this.btn_Device.BackColor = Color.FromArgb(125, 125, 125);
            this.btn_Device.ForeColor = Color.White;

            this.pnl_Device.Visible = false;
            this.pnl_Record.Visible = true;

            //初始化, 当日的记录
            this.InitLogInfo();
        }

        //添加设备

        private void btn_Add_Device_Click(object sender, EventArgs e)
        {
            AddDeviceFrm frm = new AddDeviceFrm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                // Blank input and an address already in the list are both dropped silently, with
                // no message.
                if (string.IsNullOrWhiteSpace(frm.Txt))
                    return;

                if (DeviceMng.devices.ips.Contains(frm.Txt))
                    return;

                // Called from Uc_OnUnitEvent's Add case, the sender is the row's string and
                // becomes the remark; from the button, the sender is a Button, so the remark is
                // empty.
                string remark = (sender is string) ? sender as string : "";
                DeviceMng.AddDevice(frm.Txt, remark);

                //刷新数据
                this.InitDevices();
            }
        }

        //关闭按钮

        private void lab_close_Click(object sender, EventArgs e)
        {
            // Hides instead of closing, so the form and its timer keep running and message 0x8001
            // can bring it back.
            this.TopMost = false;
            this.Hide();
        }

        //收银机对象初始化

        private void InitDevices()
        {
            // Old rows are copied out, the collection is cleared, and only then are they disposed.
            // Disposing while looping over Controls would change the collection mid-loop, and
            // Clear alone does not dispose, so each 5-second rebuild would otherwise leave
            // orphaned rows still subscribed to OnUnitEvent.
            Control[] oldControls = this.pnl_Devices.Controls.Cast<Control>().ToArray();
            this.pnl_Devices.Controls.Clear();
            foreach (Control oldControl in oldControls)
                oldControl.Dispose();
            // The list is walked in reverse because the last control added with DockStyle.Top ends
            // up at the top; this way ips[0] appears first.
            for (int i = DeviceMng.devices.ips.Count - 1; i > -1; i--)
            {
                UCDevice uc = new UCDevice(DeviceMng.devices.ips[i]);
                uc.Dock = DockStyle.Top;
                uc.OnUnitEvent += Uc_OnUnitEvent;

                // On the main machine each row shows sync status 2 if its IP is in syncips and 1
                // otherwise. On a secondary machine each row instead shows whether the main
                // machine is online.
                if (DeviceMng.self_main_flag)
                    uc.SetSyncStatus(DeviceMng.syncips.Contains(DeviceMng.devices.ips[i]) ? 2 : 1);
                else
                    uc.SetMainLinkStatus(DeviceMng.main_online);

                this.pnl_Devices.Controls.Add(uc);
            }

            // An empty list hides the scroll panel and shows the centred add button; any device
            // reverses this.
            bool nodevice = DeviceMng.devices.ips.Count == 0;
            this.pnl_Devices.Visible = !nodevice;
            this.btn_Add_Device.Visible = nodevice;
        }

        /// <summary>
        /// For Add and Delete, the sender is the row's device string; the Show case ignores it and
        /// calls DeviceMng.ShowDevice.
        /// </summary>
        private void Uc_OnUnitEvent(object sender, UnitEventType eventType)
        {
            switch (eventType)
            {
                case UnitEventType.Show:
                    //设置主机
                    DialogFrm frm1 = new DialogFrm();
                    frm1.Txt = "确定设置本机为主用机？";
                    if (frm1.ShowDialog() == DialogResult.OK)
                    {
                        DeviceMng.ShowDevice();

                        this.InitDevices();

                        if (DeviceMng.self_main_flag)
                        {
                            //直接通知shopapp变更机器码
                            MainSubSwitchService.UpdateShopAppSnAsync();
                        }

                        if (this.labKDS.Text == "[副机]KDS服务未启动")
                        {
                            this.labKDS.Text = "正在启动KDS服务...";
                            // Polling runs on a pool thread so the UI stays responsive. There are
                            // up to 10 attempts; each sleeps 2 s and then issues a GET with a 3000
                            // ms timeout, so a failure takes roughly 20 to 50 s. The port is 16868
                            // unless saas_bak.dat sets kdsport.
                            System.Threading.ThreadPool.QueueUserWorkItem(obj =>
                            {
                                int kdsPort = 16868;
                                string saasBak = AppDomain.CurrentDomain.BaseDirectory + "\\saas_bak.dat";
                                string portStr = new CashRegisterApp.Common.Tools.IniHelper(saasBak).ReadIniFile("saas", "kdsport");
                                if (!string.IsNullOrEmpty(portStr))
                                {
                                    int.TryParse(portStr, out kdsPort);
                                }
                                string url = "http://127.0.0.1:" + kdsPort + "/ping";
                                bool started = false;
                                for (int i = 0; i < 10; i++)
                                {
                                    System.Threading.Thread.Sleep(2000);
                                    try
                                    {
                                        string r = CashRegisterApp.Common.NetWork.HttpClientHelper.Get(url, 3000);
                                        // A reply counts as success when it is non-empty and does
                                        // not contain "Exception".
                                        if (!string.IsNullOrEmpty(r) && r.IndexOf("Exception") < 0)
                                        {
                                            started = true;
                                            break;
                                        }
                                    }
                                    catch { }
                                }
                                try
                                {
                                    // The label is updated back on the UI thread; exceptions, for
                                    // example from a disposed form, are ignored.
                                    this.Invoke(new MethodInvoker(() =>
                                    {
                                        this.labKDS.Text = started ? "[主机]KDS服务已启动" : "KDS服务启动失败";
                                    }));
                                }
                                catch { }
                            });
                        }
                    }
                    break;
                case UnitEventType.Add:
                    //添加设备
                    btn_Add_Device_Click(sender as string, null);
                    break;
                case UnitEventType.Delete:
                    //删除设备
                    DeviceMng.DelDevice(sender as string);
                    this.InitDevices();
                    break;
            }
        }

        private void InitThreads()
        {
            ThreadMng.Init();
            // Logs a one-line snapshot of the local IP, the main/secondary role and the main IPs
            // right after the threads start.
            Log.Write(LogType.Event, "设备信息", string.Format("本机IP={0},是否主机={1},组网主机IP={2},数据库主机IP={3},主副机数据={4}",
               DeviceMng.local_ip, DeviceMng.self_main_flag, DeviceMng.devices.mainip, MealCacheData.GetItem("mainip"), !string.IsNullOrEmpty(MealCacheData.GetItem("devices"))));
        }

        public void StartLog()
        {
            // Logging is enabled only when synclog is exactly "1". The watcher then reacts to
            // LastWrite changes of saas_cfg.ini in the program directory.
            IniHelper helper = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini");
            Log.OpenStatus(helper.ReadIniFile("saas", "synclog") == "1");

            FileSystemWatcher watcher = new FileSystemWatcher()
            {
                Path = AppDomain.CurrentDomain.BaseDirectory,
                Filter = "saas_cfg.ini",
                NotifyFilter = NotifyFilters.LastWrite,
            };
            watcher.Changed += watch_Changed;
            watcher.EnableRaisingEvents = true;
        }

        private void watch_Changed(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                // This runs on the watcher's thread. Config.backAddress is true only for "1", and
                // DisabledTestNetWork is true only for "0"; these two flags are read here, not in
                // StartLog.
                IniHelper helper = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini");
                Log.OpenStatus(helper.ReadIniFile("saas", "synclog") == "1");

                Config.backAddress = helper.ReadIniFile("saas", "backAddress") == "1";
                Config.DisabledTestNetWork = helper.ReadIniFile("saas", "network") == "0";
            }
        }
        #endregion

        #region FormMove

        private Point mouseOffset;//记录鼠标指针的坐标
        private bool isMouseDown = false;//记录鼠标按键是否按下
        private void FormMovableEvent()
        {
            lab_title.MouseDown += new MouseEventHandler(Frm_MouseDown);
            lab_title.MouseMove += new MouseEventHandler(Frm_MouseMove);
            lab_title.MouseUp += new MouseEventHandler(Frm_MouseUp);
        }
        private void Frm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The offset is the negated click point inside the title label, which sits at the
                // form's origin. Adding it to the screen cursor keeps the grabbed point under the
                // mouse: a click at (100,20) with the cursor at (500,300) places the form at
                // (400,280).
                int _x = 0 - e.X;
                int _y = 0 - e.Y;
                mouseOffset = new Point(_x, _y);
                isMouseDown = true;
            }
        }
        private void Frm_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                Point mousePos = Control.MousePosition;
                mousePos.Offset(mouseOffset.X, mouseOffset.Y);
                Location = mousePos;
            }
        }
        private void Frm_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isMouseDown = false;
                // On release the form is pushed back down, so its top edge is never left above the
                // screen.
                if (this.Top < 0)
                    this.Top = 0;
            }
        }

        #endregion

        #region Log

        private void InitLogInfo()
        {
            this.tablelist.Items.Clear();
            this.tablelist.Items.AddRange(MealCacheData.GetAllTableNames());
            this.tablelist.SelectedIndex = 0;
            this.txt_record.Clear();
            // The default range runs from today 00:00 to tomorrow 00:00, and PerformClick then
            // runs the query at once.
            this.time_s.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            this.time_e.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddDays(1);
            this.btn_Record.PerformClick();
        }

        private void btn_Record_Click(object sender, EventArgs e)
        {
            string tableid = MealCacheData.GetTableIdByIndex(this.tablelist.SelectedIndex);
            // The table id is looked up by combo index, so the item order must match
            // MealCacheData's table order. The end time is sent one minute later (18:30 becomes
            // 18:31) because the pickers work in whole minutes.
            this.txt_record.Lines = MealCacheData.QueryLog(tableid, this.time_s.Value.ToString("yyyy-MM-dd HH:mm"), this.time_e.Value.AddMinutes(1).ToString("yyyy-MM-dd HH:mm"));
            // An empty result is replaced by a notice line in the text box.
            if (this.txt_record.Lines.Length == 0)
            {
                this.txt_record.Text = "该时间内无操作记录!";
            }
        }

        private void txt_record_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.txt_record.SelectAll();
        }

        #endregion

        private void CashRegisterAppMealService_VisibleChanged(object sender, EventArgs e)
        {
            // ThreadMng.FrmShow is updated on every visibility change, including before load.
            ThreadMng.FrmShow = this.Visible;

            // 窗口重新显示时 (含从托盘恢复) 重新检测网卡状态, 令 UC 红点即时同步
            if (_formLoaded && this.Visible)
            {
                DeviceMng.RefreshLocalIp();
                foreach (Control ctrl in this.pnl_Devices.Controls)
                {
                    UCDevice uc = ctrl as UCDevice;
                    if (uc != null)
                        uc.RefreshLocalIpMatch();
                }
            }
        }
    }
}
