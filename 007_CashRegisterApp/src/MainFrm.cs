/*
 * Hosts a Chromium browser control that renders the register's local HTML interface, and it is the
 * hub between that page and the desktop side. OnLoad runs startup in a fixed order: show a loading
 * dialog on a pool thread, initialise config and the SQLite stores, offer any update, create the
 * JS-bound object, start CEF, then subscribe scanner, scale, RFID, MQTT and file-watch events.
 * Those events are pushed into the page through ExecuteScriptAsync. Calls the page makes on the
 * bound objects raise events that show, hide or position companion windows. A timed animation
 * fills the loading bar until the page reports 100 percent. Shutdown saves data, stops services
 * and kills helper processes.
 */
using AForge.Video.DirectShow;
using CashRegisterApp.Common;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.HtmlMqttNotify.Components;
using CashRegisterApp.MealService.Components;
using CashRegisterApp.SkinFrm.Components;
using CefSharp;
using CefSharp.WinForms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ViewFaceCore.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CashRegisterApp.Common.Entity.FoodAi;
using System.Timers;
using Timer = System.Windows.Forms.Timer;
using IniHelper = CashRegisterApp.Common.Drivers.IniHelper;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.FileWatchEvent;
using System.Net.Sockets;
using System.Text;
using System.Runtime.InteropServices;

namespace CashRegisterApp
{
    /// <summary>
    /// Full-screen borderless shell for the browser. It starts off-screen and is moved into view
    /// only when the page reports that loading has finished.
    /// </summary>
    public class MainFrm : Form
    {
        /// <summary>
        /// Food recognition window. It is created in OnLoad with the shared bound object, and its
        /// success event is forwarded to the page as FoodAiSuccess.
        /// </summary>
        private FoodAi foodAiFrm;
        /// <summary>
        /// Face capture window. It is created in OnLoad. Bound_OnFaceShow closes it and sets it to
        /// null on the (-1, -1) request, then creates it again on the next show request.
        /// </summary>
        private FrmFace frmFace;
        /// <summary>相机扫商品名弹窗</summary>
        private CamAddGoodsFrm camAddGoodsFrm;
        /// <summary>
        /// Null until InitBrowser runs. Every handler that touches it relies on OnLoad having
        /// reached InitBrowser first.
        /// </summary>
        public ChromiumWebBrowser browser;
        /// <summary>
        /// Registered with the page as the synchronous "bound" object. C# code also calls it
        /// directly for getItem/setItem storage, version and MQTT-time checks, so it must exist
        /// before InitBrowser and InitKeyBoard.
        /// </summary>
        private HtmlEventBound.Components.HtmlEventBound bound;
        /// <summary>
        /// A separate instance from bound, exposed to the page as the asynchronous "boundAsync"
        /// object. None of this form's events are wired to it.
        /// </summary>
        private HtmlEventBound.Components.HtmlEventBound boundAsync;
        /// <summary>
        /// Shown modally on a thread-pool thread by StartLoading. Its ProgressValue is driven by
        /// SetLoadingValue and the smooth-progress timer, and EndLoading closes it.
        /// </summary>
        FrmLoading frmLoading = new FrmLoading();
        /// <summary>
        /// OnResize does nothing until this menu window reports Inited. This prevents
        /// minimise/restore handling from racing the menu's own setup.
        /// </summary>
        AppMenuFrm menuFrm = new AppMenuFrm();

        TabletFrm tabletFrm = new TabletFrm();
        /// <summary>
        /// Called from the constructor on Windows 6.x and later, before the screen size is read.
        /// This way the process is DPI-aware when Screen.PrimaryScreen.Bounds is taken as the
        /// window size.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        public static extern bool SetProcessDPIAware();

        /// <summary>
        /// Tells whether the main window is minimised. Both scanner handlers use it to drop scans
        /// while the window is iconic.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        private static extern bool IsIconic(IntPtr hWnd);

        private OtherPayBound payBound;
        /// <summary>
        /// A WinForms timer, so its ticks run on the UI thread. StartSmoothProgress replaces it on
        /// each start, and the tick handler disposes it once _smoothStopped is set.
        /// </summary>
        private Timer _smoothProgressTimer;
        /// <summary>
        /// Runs from StartSmoothProgress to StopSmoothProgress. Its elapsed milliseconds are saved
        /// as loadDuration and set the animation length on the next launch.
        /// </summary>
        private System.Diagnostics.Stopwatch _loadStopwatch;
        /// <summary>
        /// The animation stops at 990, below the 999 cap in SetLoadingValue. The bar reaches the
        /// top only through EndLoading, never on its own.
        /// </summary>
        private double _smoothTarget = 990;
        /// <summary>
        /// Matches the 100 + 200 added by the two SetLoadingValue calls in OnLoad. The animation
        /// therefore starts where the stepped progress left off.
        /// </summary>
        private double _smoothBase = 300;
        /// <summary>
        /// Written by StopSmoothProgress, which runs from a page callback on the browser's thread.
        /// It is read by the timer tick on the UI thread, and volatile keeps that cross-thread read
        /// current.
        /// </summary>
        private volatile bool _smoothStopped = false;
        /// <summary>
        /// The amount the bar moves on each 50 ms tick. StartSmoothProgress computes it from the
        /// expected load time.
        /// </summary>
        private double _smoothIncrement;
        private double _smoothCurrent;
        
        /// <summary>
        /// Set when the window is minimised. It is cleared on the next restore, which then
        /// refreshes the browser once.
        /// </summary>
        private bool _wasMinimized = false;
        /// <summary>
        /// True from StartLoading until EndLoading. Device, tablet and file-watch handlers drop
        /// their events while it is set, and Bound_OnLoadPercent uses it so the finish step runs
        /// only once.
        /// </summary>
        private bool loading = false;
        private static bool uiMqttTimeout = false;
        /// <summary>
        /// Re-entry guard for OnFormClosing. It is set on the first pass so the shutdown steps run
        /// a single time.
        /// </summary>
        private bool closing = false;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Global keyboard hook for barcode scanners. OnLoad starts it only when
        /// Config.CheckCefScanEvent() is false; otherwise InitBrowser installs a CEF keyboard
        /// handler instead, so only one of the two feeds ScanerEvent. OnClosed stops it.
        /// </summary>
        CashRegisterApp.Common.Drivers.ScanerHook listener = new ScanerHook();
        /// <summary>
        /// Sizes the form to the primary screen and then places it entirely off-screen. On a
        /// 1920x1080 display Left becomes -1920 and Top becomes -1080, so nothing is visible until
        /// Bound_OnLoadPercent moves it to 0,0.
        /// </summary>
        public MainFrm()
        {
            InitializeComponent();
            // Replaces the title set by InitializeComponent with the configured application name.
            this.Text = RenriTecConfig.getAppName();
            if (Environment.OSVersion.Version.Major >= 6)
            {
                SetProcessDPIAware();
            }
            Config.SrceenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            Config.SrceenHeight = Screen.PrimaryScreen.Bounds.Height;
            this.Width = Config.SrceenWidth;
            this.Height = Config.SrceenHeight;
            this.Left = 0 - this.Width;
            this.Top = 0 - this.Height;

            // With the minimum size equal to the screen size, the Normal window state still fills
            // the whole screen. Bound_OnLoadPercent depends on this when it switches from
            // Maximized back to Normal.
            this.MinimumSize = new System.Drawing.Size(Config.SrceenWidth, Config.SrceenHeight);

        }
        /// <summary>
        /// ai识别成功回调
        /// </summary>
        /// <param name="dto"></param>
        private void FoodAiFrm_OnFoodAiSuccess(YuanMangAiResultInfo dto)
        {
            // The recognition result is serialised to JSON and passed as the single argument to
            // the page's FoodAiSuccess function.
            browser.ExecuteScriptAsync("FoodAiSuccess", JsonConvert.SerializeObject(dto));
        }

        /// <summary>
        /// Runs every 10 seconds from the timer created at the end of OnLoad. It always calls the
        /// page's TimerTick. If bound reports an MQTT timeout, it waits one second and checks
        /// again, and restores the window to Normal only when the timeout is still reported.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            browser.ExecuteScriptAsync("TimerTick", "");
            if (bound.checkMqttTimeOut())
            {
                Thread.Sleep(1000);
                if (bound.checkMqttTimeOut())
                {
                    this.WindowState = FormWindowState.Normal;
                }
            }
        }
        /// <summary>
        /// Empty override that does not call the base method. As a result, handlers attached to the
        /// form's Activated event are not raised.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {

        }
        /// <summary>
        /// 添加 WS_MINIMIZEBOX 窗口样式
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                // 0x20000 is the WS_MINIMIZEBOX style, the same value SetForm names. Adding it at
                // creation lets the borderless window be minimised even though the designer turns
                // MinimizeBox off.
                CreateParams createParams = base.CreateParams;
                createParams.Style |= 0x20000;
                return createParams;
            }
        }

        /// <summary>
        /// Startup order matters here. Logging and config come before the SQLite stores. The update
        /// check runs before any browser work so the app can exit to the updater. bound is created
        /// before InitBrowser, which reads and writes through it. InitKeyBoard runs after
        /// InitBrowser.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {

            SetForm();
            TabletTipClose();
            // Asked only on first run for this skin type. The initlanguage flag is written only
            // when the dialog returns OK, so a cancelled choice brings the dialog back on the next
            // start.
            if (RenriTecConfig.IsMxIpos() && RenriTecConfig.getCustomConfig("initlanguage", "") != "1")
            {
                FrmSelectLang frmSelectLang = new FrmSelectLang();
                if (frmSelectLang.ShowDialog() == DialogResult.OK)
                {
                    RenriTecConfig.setLangId(frmSelectLang.SelectedLang.k);
                    RenriTecConfig.setCustomConfig("initlanguage", "1", null);
                }
            }
            // The loading dialog opens before the slow initialisation below, so the user sees
            // progress while config and databases load.
            StartLoading();
            try
            {
                StartLog();
                Config.Initialize();
                SqliteAccess.Init();
                SqliteAccessMeal.Init();
                SqliteAccessPrinter.Init();
                SqliteAccessPrinterAct.Init();
                SqliteAccessOrder.Init();
            }
            catch (Exception ex)
            {
                // Any failure in config or database setup ends startup. The loading dialog closes,
                // a warning headed with the device serial appears, and the form closes. Messages
                // that mention network onboarding (入网) get the step-by-step onboarding
                // instructions appended.
                EndLoading();
                string msg = "【" + Config.appSn + "】\r\n" + ex.Message;
                if (ex.Message.IndexOf("入网") > -1)
                {
                    msg = "【" + Config.appSn + "】" + ex.Message;
                    msg += "\r\n\r\n《自购/windows终端带机入网流程》";
                    msg += "\r\n\r\n1）一代登录合作方平台，选择终端管理→现有终端查询→自带机批量入网/自带机单个入网；填写sn/tusn号（即机器序列号），提交成功，即入库成功。";
                    msg += "\r\n\r\n2）一代或二代，登录合作方平台，选择商户信息管理→已入网商户管理→终端管理，查询商户点击“查看详情”，终端管理-新增终端，输入需要挂靠的终端序列号。";
                    msg += "\r\n\r\n3）变更单审核通过后，终端开通成功。现有终端查询可以看到开通状态。";
                    msg += "\r\n\r\n4）终端开通后，sp商户后台，设置-终端管理，可以查看到该入网终端。";
                }
                MessageBox.Show(msg, RenriTecConfig.getAppName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Close();
                return;
            }

            Log.Write(LogType.正常, "系统启动", "验证系统是否需要升级");
            // A null result means no update is offered. On OK, the version is recorded and the
            // updater is launched with the release notes, and the app exits. On Cancel, that
            // version is recorded as skipped. Any other result simply continues startup, and the
            // loading dialog is shown again.
            TargetVersionData targetVersion = Config.checkVersion();
            if (targetVersion != null)
            {
                EndLoading();
                Log.Write(LogType.正常, "系统启动", "提示升级");
                // Normalises line endings for the dialog. Removing every CR first and then turning
                // each LF into CRLF makes "a\r\nb" and "a\nb" both display as "a\r\nb".
                string remark = targetVersion.remark.Replace("\r", "").Replace("\n", "\r\n");
                FrmUpdate frmUpdate = new FrmUpdate(remark, targetVersion.updateType);
                DialogResult result = frmUpdate.ShowDialog();
                if (result == DialogResult.OK)
                {
                    Config.setUpdateVersion(targetVersion);
                    Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\CashRegisterAppUpdate.exe", remark);
                    Application.Exit();
                    return;
                }
                else if (result == DialogResult.Cancel)
                {
                    Config.jumpVersion(targetVersion.version);
                }
                StartLoading();
            }
            bound = new HtmlEventBound.Components.HtmlEventBound();
            bound.updateGoodsActionEx();
            // The food recognition window gets the same bound instance that the page will later
            // see as "bound".
            foodAiFrm = new FoodAi(bound);
            foodAiFrm.OnFoodAiSuccess += FoodAiFrm_OnFoodAiSuccess;
            frmFace = new FrmFace();
            frmFace.OnFaceSuccess += FrmFace_OnFaceSuccess;

            //检查Saas版本渠道下是否断网（弹出联网页面）
            new CheckSaasNet().Start();
            // SetLoadingValue adds to the current value rather than setting it. After this call
            // and the one after InitBrowser, the bar stands at 300, which is _smoothBase.
            SetLoadingValue(100);
            Log.Write(LogType.正常, "系统启动", "开始显示副屏");
            // Requests from the meal service client are answered in-process by
            // MainAppServiceManger, in both the async and the sync form.
            MealActionClient.OnMainServiceRequestAsync += MealActionClient_OnMainServiceRequestAsync;
            MealActionClient.OnMainServiceRequest += MealActionClient_OnMainServiceRequest;
            Log.Write(LogType.正常, "系统启动", "开始绑定数据对象");

            // Creates the browser, registers the JS objects and wires bound's events. It throws if
            // CEF cannot start even after its cache is cleared, and OnLoad does not catch that.
            InitBrowser();

            Log.Write(LogType.正常, "系统启动", "绑定数据对象完成");
            SetLoadingValue(200);

            StartSmoothProgress();

            // MQTT messages and orders from MainAppServiceManger.OnOrder share one handler, so
            // both reach the page through MQTTMessage.
            MqttNotify.OnConnectStateChange += MqttNotify_OnConnectStateChange;
            MqttNotify.OnMessage += MqttNotify_OnMessage;
            MainAppServiceManger.OnOrder += MqttNotify_OnMessage;

            // This is the complement of the check in InitBrowser. The global hook is started only
            // when scans are not taken from the browser's keyboard handler.
            if (!Config.CheckCefScanEvent())
            {
                listener.ScanerEvent += Listener_ScanerEvent;
                listener.Start();
            }
            Log.Write(LogType.正常, "系统启动", "开启MQTT消息监听");
            Weigher.OnWeigher += Weigher_OnWeigher;
            RFID.OnRFIDScanTab += RFID_OnRFIDScanTab;
            Log.Clear(7);
            menuFrm.OnReLoad += MenuFrm_OnReLoad;
            menuFrm.OnFocus += MenuFrm_OnFocus;

            tabletFrm.OnTablet += TabletFrm_OnTablet;

            OrderCacheData.StartOrderSyncExec();

            // FileWatchService raises its own events for the page. StartFileWatch separately
            // watches changefile.dat in the application folder.
            FileWatchService.Initialize();
            FileWatchService.OnFileWatchEvent += FileWatchService_OnFileWatchEvent;
            StartFileWatch();

            PowerHelper.PreventSleep();

            // Must come after InitBrowser because it writes through bound.
            InitKeyBoard();

            Log.Write(LogType.正常, "系统启动完成", "当前版本：" + Config.version + Config.versionTm);

            // A local timer whose Tick handler is Timer_Tick, firing every 10 seconds for as long
            // as the form runs.
            Timer timer = new Timer();
            timer.Interval = 10000;
            timer.Tick += Timer_Tick;
            timer.Start();

            OctopusTimerSettleService.Initialize();
        }
        void FrmFace_OnFaceSuccess(string openId)
        {
            // The identifier from a successful face match is passed straight to the page's
            // FaceSuccess function.
            browser.ExecuteScriptAsync("FaceSuccess", openId);
        }
        private void InitKeyBoard()
        {
            try
            {
                // The flag file lives in the user's Documents folder under keyboard\keyboard.json.
                // When the file is absent, nothing happens.
                string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "keyboard"), "keyboard.json");
                if (File.Exists(path))
                {
                    JToken propertyData = JObject.Parse(File.ReadAllText(path));
                    // Runs once per file. The first time init is not "1", the page setting
                    // openKeyboard is set to "false" and init is written back as "1", so later
                    // starts leave the user's choice alone.
                    if (propertyData["init"].ToString() != "1")
                    {
                        bound.setItem("openKeyboard", "false");
                        propertyData["init"] = "1";
                        File.WriteAllText(path, JsonConvert.SerializeObject(propertyData));
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse or write errors only produce a log entry; startup continues.
                Log.Write(LogType.正常, "初始化键盘", ex.Message);
            }

        }
        private void StartFileWatch()
        {
            // 创建文件监视器
            FileSystemWatcher watch = new FileSystemWatcher();
            // 设置文件监视路径
            watch.Path = AppDomain.CurrentDomain.BaseDirectory;
            // 设置文件监视选项  
            watch.Filter = "changefile.dat";
            // Reacts only to last-write changes of changefile.dat in the application folder. Other
            // writers use this file to push a message to the page.
            watch.NotifyFilter = NotifyFilters.LastWrite;
            // 设置文件改变触发相应事件  
            watch.Changed -= null;
            // Watch_Changed runs on a FileSystemWatcher thread-pool thread, not the UI thread. A
            // single save can raise Changed more than once, so the page may receive the same
            // payload repeatedly.
            watch.Changed += Watch_Changed;
            watch.EnableRaisingEvents = true;
        }
        /// <summary>  
        /// 监视文件发生改变时执行的操作  
        /// </summary>  
        /// <param name="sender"></param>  
        /// <param name="e"></param>  
        private void Watch_Changed(object sender, FileSystemEventArgs e)
        {
            // 如果改变类型为更改（note:这里有很多类型）  
            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                // The file is read as an INI file whose info/data value holds a JSON
                // FileWatchInfo. An empty value or a null result stops here. Otherwise the page's
                // CustomFileChange gets an object with the properties Type and data, in exactly
                // that casing.
                try
                {
                    IniHelper helper = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\changefile.dat");
                    string fileWatch = helper.ReadIniFile("info", "data");
                    if (String.IsNullOrEmpty(fileWatch))
                        return;
                    FileWatchInfo filedata = JsonConvert.DeserializeObject<FileWatchInfo>(fileWatch);
                    if (filedata == null)
                        return;
                    browser.ExecuteScriptAsync("CustomFileChange", JsonConvert.SerializeObject(new { Type = filedata.Type, data = filedata.Data }));
                }
                catch (Exception ex)
                {
                    // Read and parse errors are logged with their stack trace and not rethrown.
                    Log.Write(LogType.异常, "文件变更通知异常", ex.Message + ex.StackTrace);
                }

            }
        }
        /// <summary>
        /// saas_cfg.ini controls logging. The value "1" under saas/log or saas/synclog turns the
        /// matching log on, and any other value or a missing key turns it off. The watcher below
        /// re-applies the settings whenever the file is rewritten.
        /// </summary>
        public void StartLog()
        {
            string log = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini").ReadIniFile("saas", "log");
            string synclog = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini").ReadIniFile("saas", "synclog");
            Log.OpenStatus(log == "1");
            Log.OpenStatusEx(synclog == "1");
            FileSystemWatcher watch = new FileSystemWatcher();
            // 设置文件监视路径  
            watch.Path = AppDomain.CurrentDomain.BaseDirectory;
            // 设置文件监视选项  
            watch.Filter = "saas_cfg.ini";
            watch.NotifyFilter = NotifyFilters.LastWrite;
            // 设置文件改变触发相应事件  
            watch.Changed += watch_Changed;
            watch.EnableRaisingEvents = true;
        }
        /// <summary>  
        /// 监视文件发生改变时执行的操作  
        /// </summary>  
        /// <param name="sender"></param>  
        /// <param name="e"></param>  
        private void watch_Changed(object sender, FileSystemEventArgs e)
        {
            // 如果改变类型为更改（note:这里有很多类型）  
            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                // Re-reads both log switches on every write. The network key is read only here:
                // the value "0" sets Config.DisabledTestNetWork, and any other value clears it.
                IniHelper helper = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini");
                string log = helper.ReadIniFile("saas", "log");
                string synclog = helper.ReadIniFile("saas", "synclog");
                Log.OpenStatus(log == "1");
                Log.OpenStatusEx(synclog == "1");
                Config.DisabledTestNetWork = helper.ReadIniFile("saas", "network") == "0";
            }
        }
        /// <summary>
        /// Unhooks the global keyboard listener before the base close processing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            listener.Stop();
            base.OnClosed(e);
        }
        /// <summary>
        /// Minimising hides all four companion windows. Restoring shows only the menu and tablet
        /// windows again; the food recognition and face windows reappear only when the page asks
        /// for them.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // 如果快捷界面还未初始化完成，不要处理最小化和还原的逻辑，避免初始化竞争
            if (!menuFrm.Inited)
                return;

            //最小化
            if (this.WindowState == FormWindowState.Minimized)
            {
                _wasMinimized = true;
                if (menuFrm != null)
                    menuFrm.HideFrm();
                if (tabletFrm != null)
                    tabletFrm.HideFrm();
                if (foodAiFrm != null)
                {
                    foodAiFrm.HideFrm();
                }
                if (frmFace != null)
                {
                    frmFace.Hide();
                }
            }
            //最大化
            else if (WindowState == FormWindowState.Maximized || WindowState == FormWindowState.Normal)
            {
                if (menuFrm != null)
                    menuFrm.ShowFrm();
                if (tabletFrm != null)
                    tabletFrm.ShowFrm();
                if (_wasMinimized)
                {
                    _wasMinimized = false;
                    // 刷新 webview 以修复最小化后恢复空白问题
                    if (browser != null && browser.IsBrowserInitialized)
                    {
                        // Queued with BeginInvoke so the refresh and focus run after the resize
                        // has finished. Errors are only logged.
                        this.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                browser.Refresh();
                                browser.Focus();
                            }
                            catch (Exception ex)
                            {
                                Log.Write(LogType.异常, "最小化恢复刷新浏览器异常", ex.Message);
                            }
                        }));
                    }
                }
            }
        }/// <summary>
         /// 设置窗体样式
         /// </summary>
        public void SetForm()
        {
            // GetWindowLong/SetWindowLong with index -16 read and write the window style
            // (GWL_STYLE). This adds the system menu and minimise box to the borderless window at
            // load time, when Handle exists.
            int WS_SYSMENU = 0x00080000;
            int WS_MINIMIZEBOX = 0x00020000;
            int num = Win32API.GetWindowLong(new System.Runtime.InteropServices.HandleRef(this, this.Handle), -16);
            Win32API.SetWindowLong(new System.Runtime.InteropServices.HandleRef(this, this.Handle), -16, num | WS_SYSMENU | WS_MINIMIZEBOX);

            try
            {
                // Loads the icon from the application folder. If the file is missing or invalid,
                // the designer's icon stays and the error is logged.
                this.Icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "\\ic_launcher.ico");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.异常, "加载ic_launcher.ico出错", ex.Message);
            }
        }

        /// <summary>
        /// The version test needs both major &lt;= 6 and minor &lt;= 1. Version 6.1 passes, 6.2
        /// does not, and 5.2 does not. On matching systems it turns off the touch-keyboard touch
        /// target and edge target when they are 1. A missing registry key makes OpenSubKey return
        /// null, and the resulting exception is swallowed.
        /// </summary>
        public static void TabletTipClose()
        {
            try
            {
                //Windows7及以下
                if (Environment.OSVersion.Version.Major <= 6 && Environment.OSVersion.Version.Minor <= 1)
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\TabletTip\1.7", true);
                    object value = key.GetValue("ShowIPTipTouchTarget");
                    if (value != null && Convert.ToInt32(value) == 1)
                    {
                        key.SetValue("ShowIPTipTouchTarget", 0);
                    }
                    RegistryKey key2 = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\TabletTip\1.7", true);
                    object value2 = key2.GetValue("EnableEdgeTarget");
                    if (value2 != null && Convert.ToInt32(value2) == 1)
                    {
                        key2.SetValue("EnableEdgeTarget", 0);
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 显示正在加载窗体
        /// </summary>
        private void StartLoading()
        {
            // ShowDialog runs on a pool thread, so the modal loading form pumps its own messages
            // while the UI thread continues through OnLoad.
            ThreadPool.QueueUserWorkItem(new WaitCallback(frmDialogShow), frmLoading);
            loading = true;
        }

        /// <summary>
        /// Any exception from showing the dialog is swallowed, so loading never blocks startup.
        /// </summary>
        private void frmDialogShow(object obj)
        {
            try
            {
                (obj as FrmLoading).ShowDialog();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds value to the current progress and caps the result at 999. For example, 950 + 100
        /// becomes 999, not 1050. The update runs through UIThread on this form's thread.
        /// </summary>
        private void SetLoadingValue(Int32 value)
        {
            UIThread(this, () =>
            {
                value = frmLoading.ProgressValue + value;
                //加载进度不能达到1000
                if (value > 1000)
                {
                    value = 999;
                }
                frmLoading.ProgressValue = value;
            });
        }
        /// <summary>
        /// 关闭加载窗体
        /// </summary>
        private void EndLoading()
        {
            //设置为false提高切换界面之前，不会将菜单界面显示出来
            loading = false;
            // loading is cleared before the synchronous Invoke, so device handlers stop dropping
            // events at once. Inside, the loading form closes, the menu window appears, the splash
            // image is fetched for next time and the browser gets focus.
            this.Invoke(new Action(() =>
            {
                frmLoading.Exit();
                menuFrm.ShowFrm();
                DownloadLoadingImage();
                if (browser != null)
                    browser.Focus();
            }));
        }

        /// <summary>
        /// Only skins whose versionType is empty, 90, 91 or 92 fetch a launch image; all others
        /// return at once. An empty value uses the default image. Each type picks its own address,
        /// and the download always overwrites skin\temp.jpg.
        /// </summary>
        public void DownloadLoadingImage()
        {
            string skinPath = AppDomain.CurrentDomain.BaseDirectory + "\\skin";

            var skinIni = new Common.Tools.IniHelper(skinPath + "\\skin.ini");
            var versionType = skinIni.ReadIniFile("config", "versionType");

            if (!string.IsNullOrEmpty(versionType) && versionType != "90" && versionType != "92" && versionType != "91")
                return;//只有这些版本，下载启动图片(开启广告图)
            var src = "https://images.example/saas/Splash_Ad/fzgsy/LaunchPage.jpg";
            if (versionType == "90")
                src = "https://images.example/saas/Splash_Ad/mxxx/LaunchPage.jpg";
            if (versionType == "92")
                src = "https://images.example/saas/Splash_Ad/mxls/LaunchPage.jpg";
            if (versionType == "91")
                src = "https://images.example/saas/Splash_Ad/mxipos/LaunchPage.jpg";
            var fileName = "temp.jpg";
            var file = System.IO.Path.Combine(skinPath, fileName);
            DownLoadHelper.DownLoadFile(src, file);
        }
        /// <summary>
        /// 初始化浏览器并加载当前HTML页面
        /// </summary>
        public void InitBrowser()
        {
            // Right after an install, the page's InitStatus and cached login are reset and the
            // flag is cleared, so this block runs once per install.
            if (CashRegisterApp.Common.AppConfig.Config.getInstallStatus())
            {
                bound.setItem("InitStatus", "0");
                bound.setItem("cache_login", "");
                CashRegisterApp.Common.AppConfig.Config.setInstallStatus(false);
                AutoStartHelper.AutoStartTodesk();
            }
            try
            {
                // Maps the stored versionType to the one the page gets. A missing value means "0",
                // and "4" becomes "1". Example: "0" with mealModel "1" and either barModel "1" or
                // mchnt_isfma "1" becomes "9".
                string versionType ="0";
                string version_type = bound.getItem("versionType");
                if (!string.IsNullOrWhiteSpace(version_type))
                    versionType = version_type;
                if (versionType == "4")
                    versionType = "1";
                bool isMeal = versionType == "0" && bound.getItem("mealModel") == "1";
                if (isMeal && bound.getItem("barModel") == "1")
                    versionType = "9";//卡头版本
                if (isMeal && versionType != "9" && bound.getItem("mchnt_isfma") == "1")
                    versionType = "9";//卡头版本
                var realType = RenriTecConfig.getSkinConfig("versionType");
                var back = RenriTecConfig.getCustomConfig("realType", "");
                // && binds tighter than ||. This reads as skin 90, or skin 91 with the stored
                // realType 90. Example: skin "91" with realType "90" gives "11". These skin checks
                // run last, so they override the mapping above.
                if ("90".Equals(realType) || "91".Equals(realType) && "90".Equals(back))
                {
                    versionType = "11";
                }
                if ("92".Equals(realType) || "91".Equals(realType) && "92".Equals(back))
                {
                    versionType = "13";
                }
                bound.setVersionType(versionType);
                string themeType = "0";
                string theme_type = bound.getItem("themeType");
                if (!string.IsNullOrWhiteSpace(theme_type))
                    themeType = theme_type;
                bound.setTheme(themeType);//设置主题
                MainAppServiceManger.Init();//启动后台服务
            }
            catch { }

            string path = AppDomain.CurrentDomain.BaseDirectory + "\\html\\exec\\index.html";
            // saas_bak.dat holds the browser switches: remote debugging, GPU use and the JS heap
            // size.
            IniHelper bakIni = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_bak.dat");
            CefSettings settings = new CefSettings();
            // Page storage lives in localStorage under the application folder. The retry path
            // below empties this folder when CEF fails to start.
            settings.CachePath = AppDomain.CurrentDomain.BaseDirectory + "\\localStorage";
            // Disable Logging by default
            settings.LogSeverity = LogSeverity.Disable;
            if (bakIni.ReadIniFile("saas", "log") == "1")
            {
                // With saas/log set to "1", DevTools can attach remotely on port 8888.
                settings.RemoteDebuggingPort = 8888;
            }

            settings.CefCommandLineArgs.Add("proxy-auto-detect", "0");
            settings.CefCommandLineArgs.Add("no-proxy-server", "1");
            // 禁止后台计时器节流和省电模式
            settings.CefCommandLineArgs.Add("disable-background-timer-throttling", "1");
            settings.CefCommandLineArgs["disable-features"] = "PowerSaveMode";
            if (bakIni.ReadIniFile("saas", "disableGpu") == "1")//禁用GPU加速
            {
                settings.CefCommandLineArgs.Add("disable-gpu", "1");
                settings.CefCommandLineArgs.Add("disable-gpu-compositing", "1");
                settings.CefCommandLineArgs.Add("enable-begin-frame-scheduling", "1");
                settings.CefCommandLineArgs.Add("disable-gpu-vsync", "1");
                Log.Write(LogType.正常, "初始化浏览器", "禁用GPU加速");
            }
            else
            {
                settings.CefCommandLineArgs.Add("gpu-process-crash-limit", "10");
            }
            settings.CefCommandLineArgs.Add("disable-direct-write", "1");
            settings.CefCommandLineArgs.Add("high-dpi-support", "1");
            settings.CefCommandLineArgs.Add("force-device-scale-factor", "1");
            // The heap flag is added only for values from 512 through 2000. "1536" gives
            // --max_old_space_size=1536. "3000" is out of range, and "abc" fails TryParse, which
            // leaves 0, so neither adds the flag.
            int maxSpaceSize = 1024;
            string maxSpaceSizeStr = bakIni.ReadIniFile("saas", "maxSpaceSize");
            if (!string.IsNullOrWhiteSpace(maxSpaceSizeStr))
            {
                int.TryParse(maxSpaceSizeStr, out maxSpaceSize);
            }
            if (maxSpaceSize >= 512 && maxSpaceSize <= 2000)
            {
                settings.CefCommandLineArgs.Add("--js-flags", "--max_old_space_size=" + maxSpaceSize);
            }
            
            settings.CefCommandLineArgs["touch-events"] = "enabled";
            // With the multi-threaded loop, CEF runs on its own UI thread. Calls from the page
            // into the bound objects therefore arrive off the WinForms thread, which is why the
            // handlers below use Invoke.
            settings.MultiThreadedMessageLoop = true;
            settings.WindowlessRenderingEnabled = false;
            try
            {
                // If the first start fails, the cache folder's contents are deleted and startup is
                // tried once more. A second failure is logged and rethrown.
                Cef.Initialize(settings);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.异常, "初始化浏览器", "CEF首次初始化失败，尝试清理缓存后重试：" + ex.Message);
                try
                {
                    DeleteDir(AppDomain.CurrentDomain.BaseDirectory + "\\localStorage");
                    Cef.Initialize(settings);
                }
                catch (Exception ex2)
                {
                    Log.Write(LogType.异常, "初始化浏览器", "CEF清理缓存后仍初始化失败：" + ex2.Message);
                    throw;
                }
            }
            Cef.EnableHighDPISupport();
            browser = new ChromiumWebBrowser(path);
            browser.BrowserSettings.WebSecurity = CefState.Disabled;//忽略跨域限制
            // The lifespan handler's Page holds the second window opened by the page.
            // bound_OnNotify and Bound_OnLoadPercent expect its first control to be a
            // ChromiumWebBrowser.
            browser.LifeSpanHandler = new CefLifeSpanHandler();
            // When scans come through the browser, the CEF keyboard handler feeds
            // CefKeyboardHandler_ScanerEvent, and OnLoad leaves the global hook off.
            if (Config.CheckCefScanEvent())
            {
                CefKeyboardHandler handle = new CefKeyboardHandler();
                handle.ScanerEvent += CefKeyboardHandler_ScanerEvent;
                browser.KeyboardHandler = handle;
            }
            browser.FocusHandler = null;
            this.Controls.Add(browser);
            browser.FrameLoadEnd += Browser_FrameLoadEnd;
            browser.Dock = DockStyle.Fill;
            browser.MenuHandler = new MenuHandler();
            browser.DownloadHandler = new DownloadHandler();
            browser.IsBrowserInitializedChanged += browser_IsBrowserInitializedChanged;
            // bound raises these events when the page calls into it, so they run on CEF's thread.
            // The handlers that touch windows marshal to the UI thread themselves.
            bound.OnLoadPercent += Bound_OnLoadPercent;
            bound.OnMainFrmExit += bound_OnMainFrmExit;
            bound.OnMainFrmMinSize += Bound_OnMainFrmMinSize;
            bound.OnNotify += bound_OnNotify;
            bound.OnTabletShow += Bound_OnTabletShow;
            bound.OnFoodAiShow += Bound_OnFoodAiShow;
            bound.OnFoodAiSetCameraShow += FoodAiSetCameraShow;
            bound.OnCamAddGoodsSetCameraShow += CamAddGoodsSetCameraShow;
            bound.OnSetFoodAiShow += Bound_OnSetFoodAiShow;
            bound.OnMissAiGoods += Bound_OnMissAiGoods;
            bound.OnFaceShow += Bound_OnFaceShow;
            bound.OnCamAddGoodsShow += Bound_OnCamAddGoodsShow;
            // The page sees three objects: bound (synchronous), boundAsync and payBoundAsync (both
            // asynchronous, returning promises).
            browser.RegisterJsObject("bound", bound);
            boundAsync = new HtmlEventBound.Components.HtmlEventBound();
            browser.RegisterAsyncJsObject("boundAsync", boundAsync);
            payBound = new OtherPayBound();
            browser.RegisterAsyncJsObject("payBoundAsync", payBound);

            // 初始化拼音工具（一次性耗时）
            try
            {
                // The dictionary ships with the HTML assets, and the usage statistics live under
                // data. Any failure is ignored so the browser still comes up.
                string pinyinDictPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "html", "base", "js", "pinyin-dict.json");
                string pinyinStatsPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "data", "pinyin-userstats.json");
                PinyinService.EnsureInitialized(pinyinDictPath, pinyinStatsPath);
            }
            catch { /* 初始化失败不影响主流程 */ }

        }

        /// <summary>
        /// 处理小屏发送的拍摄消息
        /// </summary>
        /// <param name="show"></param>
        private void Bound_OnFaceShow(bool show, int y, int size)
        {
            // The pair y = -1 and size = -1 tears down the face window and also closes the camera
            // goods window. Any other call recreates the face window if needed and shows it at the
            // given y and size, or hides it.
            this.Invoke(new Action(() =>
            {
                if (y == -1 && size == -1 && frmFace != null)
                {
                    frmFace.Close();
                    frmFace.OnFaceSuccess -= (FrmFace_OnFaceSuccess);
                    frmFace = null;
                    if (camAddGoodsFrm != null)
                    {
                        camAddGoodsFrm.OnRecognized -= CamAddGoodsFrm_OnRecognized;
                        camAddGoodsFrm.Close();
                        camAddGoodsFrm = null;
                    }
                    return;
                }
                if (frmFace == null)
                {
                    frmFace = new FrmFace();
                    frmFace.OnFaceSuccess += FrmFace_OnFaceSuccess;
                }
                if (show)
                {
                    frmFace.ShowForm(y, size);
                }
                else
                {
                    frmFace.HideForm();
                }
            }));
        }

        private void Bound_OnMissAiGoods(int id)
        {
            // Called directly on the calling thread without Invoke.
            foodAiFrm.MissAiGoods(id);
        }

        /// <summary>
        /// 显示或关闭相机扫商品名窗口，识别结果通过 CamAddGoodsRecognized 推送到页面。
        /// </summary>
        private void Bound_OnCamAddGoodsShow(bool show)
        {
            // Reuses the window unless it is null or disposed. The FormClosed handler clears the
            // field, so a window closed by the user is rebuilt on the next show.
            this.Invoke(new Action(() =>
            {
                if (show)
                {
                    if (camAddGoodsFrm == null || camAddGoodsFrm.IsDisposed)
                    {
                        camAddGoodsFrm = new CamAddGoodsFrm(bound);
                        camAddGoodsFrm.OnRecognized += CamAddGoodsFrm_OnRecognized;
                        camAddGoodsFrm.FormClosed += (s, e) => { camAddGoodsFrm = null; };
                    }
                    camAddGoodsFrm.ShowForm();
                }
                else
                {
                    if (camAddGoodsFrm != null && !camAddGoodsFrm.IsDisposed)
                    {
                        camAddGoodsFrm.Close();
                        camAddGoodsFrm = null;
                    }
                }
            }));
        }

        private void CamAddGoodsFrm_OnRecognized(string data)
        {
            try
            {
                // Recognition data is passed unchanged to the page's CamAddGoodsRecognized.
                // Failures are only logged.
                browser.ExecuteScriptAsync("CamAddGoodsRecognized", data);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.异常, "CamAddGoodsFrm_OnRecognized", ex.Message);
            }
        }

        private void Bound_OnSetFoodAiShow(bool show)
        {
            foodAiFrm.SetAiLivePreview(show);
        }

        internal void FoodAiSetCameraShow()
        {
            // ShowDialog inside Invoke keeps the calling browser thread waiting until the camera
            // dialog closes. This path opens FrmSetCamera with 0, and the goods-scanning path uses
            // 1.
            this.Invoke(new Action(() =>
            {
                FrmSetCamera frmCamera = new FrmSetCamera(0);
                frmCamera.TopMost = true;
                frmCamera.ShowDialog();
            }));
        }

        /// <summary>
        /// 相机扫商品名设置摄像头
        /// </summary>
        internal void CamAddGoodsSetCameraShow()
        {
            // The preview window is closed before the settings dialog opens; a later show request
            // creates a new one.
            this.Invoke(new Action(() =>
            {
                // 先关闭当前预览窗
                if (camAddGoodsFrm != null)
                {
                    camAddGoodsFrm.Close();
                    camAddGoodsFrm = null;
                }
                FrmSetCamera frmCamera = new FrmSetCamera(1);
                frmCamera.TopMost = true;
                frmCamera.ShowDialog();
            }));
        }

        private void Bound_OnFoodAiShow(bool show, int l, int t, int w, int h)
        {
            // Only show or hide is applied; the position and size arguments are not used.
            this.Invoke(new Action(() =>
            {
                if (show)
                {
                    foodAiFrm.ShowFrm();
                }
                else
                {
                    foodAiFrm.HideFrm();
                }
            }));
        }

        private void bound_OnNotify(string action, string paramStr)
        {
            // Relays the message to OnSecondSrceenMsg in the second window's browser. If that
            // window is not open, the message is dropped.
            if ((((browser.LifeSpanHandler as CefLifeSpanHandler).Page != null)
                 && (((browser.LifeSpanHandler as CefLifeSpanHandler).Page.Controls.Count > 0)
                 && (((browser.LifeSpanHandler as CefLifeSpanHandler).Page.Controls[0]) is ChromiumWebBrowser))))
            {
                ((browser.LifeSpanHandler as CefLifeSpanHandler).Page.Controls[0] as ChromiumWebBrowser).ExecuteScriptAsync("OnSecondSrceenMsg", action, paramStr);
            }
        }
        /// <summary>
        /// 关闭主窗体，并释放子窗体资源
        /// </summary>
        /// <param name="restart">是否重启</param>
        private void bound_OnMainFrmExit(bool restart)
        {
            //关闭进程
            if (restart)
            {
                // On restart, the HTTP service port is released before reStart starts the new
                // instance.
                MainAppServiceManger.StopHttpService();//网络版重启关闭网络服务器监听端口
                reStart();
            }
            try
            {
                // The browser is closed and disposed, and CEF is shut down, before
                // Application.Exit, which then runs OnFormClosing. Errors at each step are
                // swallowed so the exit always goes ahead.
                browser.CloseDevTools();
                browser.GetBrowser().CloseBrowser(true);
            }
            catch { }
            // Wait for CefSharp to shutdown
            try
            {
                if (browser != null)
                {
                    browser.Dispose();
                    Cef.Shutdown();
                }
            }
            catch { }
            Application.Exit();
        }
        /// <summary>
        /// 是否最小化
        /// </summary>
        /// <param name="status"></param>
        private void Bound_OnMainFrmMinSize(string status)
        {
            this.Invoke(new Action(() =>
            {
                // "0" only logs when the window is minimised and does not restore it. Any other
                // value minimises the window, and OnResize then hides the companion windows.
                if (status == "0")
                {
                    if (this.WindowState == FormWindowState.Minimized)
                    {
                        Log.Write(LogType.正常, "窗体最小化", "恢复窗体显示");
                    }
                }
                else
                {
                    Log.Write(LogType.正常, "窗体最小化", "手动最小化窗体");
                    this.WindowState = FormWindowState.Minimized;
                }
            }));
        }
        /// <summary>
        /// 页面加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
        }


        //登陆界面加载完成时触发
        private void Bound_OnLoadPercent(int percent)
        {
            // Acts only on 100 or more, and only while loading is true, so later reports do
            // nothing. It stops the animation, records the load time, closes the loading dialog
            // and then moves the window into view.
            if (percent >= 100)
            {
                if (!loading)
                    return;
                StopSmoothProgress();
                EndLoading();
                // The page calls on the browser's thread; the window moves on its own thread.
                this.Invoke(new Action(() =>
                {
                    if ((browser.LifeSpanHandler as CefLifeSpanHandler).Page != null)
                        (browser.LifeSpanHandler as CefLifeSpanHandler).Page.WindowState = FormWindowState.Normal;
                    // The form leaves its off-screen spot for 0,0. The Maximized-then-Normal
                    // switch redraws it, and since MinimumSize is the screen size, Normal still
                    // covers the whole screen.
                    this.Left = 0;
                    this.Top = 0;
                    this.WindowState = FormWindowState.Maximized;
                    this.WindowState = FormWindowState.Normal;
                    this.Activate();
                    browser.Refresh();
                    browser.Focus();
                }));
            }
        }

        private void StartSmoothProgress()
        {
            _smoothStopped = false;
            //dispose上一次的timer再new一个，防止上一次关闭timer失败
            if (_smoothProgressTimer != null)
            {
                _smoothProgressTimer.Stop();
                _smoothProgressTimer.Dispose();
                _smoothProgressTimer = null;
            }
            // The stopwatch starts here and is read in StopSmoothProgress.
            _loadStopwatch = Stopwatch.StartNew();
            //读取上次加载耗时，自适应动画时长
            int animDuration = 8000;
            try
            {
                string lastDuration = RenriTecConfig.getCustomConfig("loadDuration", "");
                int lastMs;
                // The last load time is used only when it lies strictly between 500 and 30000 ms;
                // otherwise 8000 is used. Example: the default 8000 ms over 50 ms ticks is 160
                // steps, so each tick adds (990 - 300) / 160 = 4.3125.
                if (!string.IsNullOrEmpty(lastDuration) && int.TryParse(lastDuration, out lastMs) && lastMs > 500 && lastMs < 30000)
                {
                    animDuration = lastMs;
                }
            }
            catch { }
            int timerInterval = 50;
            double steps = (double)animDuration / timerInterval;
            _smoothIncrement = (_smoothTarget - _smoothBase) / steps;
            _smoothCurrent = _smoothBase;
            _smoothProgressTimer = new Timer();
            _smoothProgressTimer.Interval = timerInterval;
            _smoothProgressTimer.Tick += SmoothProgressTimer_Tick;
            _smoothProgressTimer.Start();
        }

        private void SmoothProgressTimer_Tick(object sender, EventArgs e)
        {
            // The stop request is handled on the timer's own thread, which disposes the timer.
            if (_smoothStopped)
            {
                _smoothProgressTimer.Stop();
                _smoothProgressTimer.Dispose();
                _smoothProgressTimer = null;
                return;
            }
            _smoothCurrent += _smoothIncrement;
            int next = (int)_smoothCurrent;
            // On reaching 990 the timer stops but is not disposed here; the next
            // StartSmoothProgress disposes it.
            if (next >= (int)_smoothTarget)
            {
                next = (int)_smoothTarget;
                _smoothProgressTimer.Stop();
            }
            //只在进度递增时更新，防止倒退
            int current = frmLoading.ProgressValue;
            // The bar only moves forward, so a larger value already set by SetLoadingValue is
            // never pulled back.
            if (next > current)
            {
                frmLoading.ProgressValue = next;
            }
        }

        private void StopSmoothProgress()
        {
            // The timer sees this flag on its next tick. The saved duration becomes the next
            // animation length; for example, 12000 ms gives 240 steps of 2.875.
            _smoothStopped = true;
            if (_loadStopwatch != null)
            {
                _loadStopwatch.Stop();
                long elapsedMs = _loadStopwatch.ElapsedMilliseconds;
                //保存加载耗时，下次自动适配
                try
                {
                    RenriTecConfig.setCustomConfig("loadDuration", elapsedMs.ToString(), "");
                }
                catch { }
                _loadStopwatch = null;
            }
        }
        private void browser_IsBrowserInitializedChanged(object sender, IsBrowserInitializedChangedEventArgs e)
        {

        }
        //MQTT消息
        private void MqttNotify_OnMessage(string message)
        {
            // toObject "32" is handled entirely in C#: delStatus "1" deletes the template, and
            // anything else updates it. It returns without telling the page or updating the MQTT
            // time. For "03", the list is replaced by bound.setGoodsCount's result and
            // re-serialised. Everything else passes through unchanged to MQTTMessage, after which
            // the receive time is recorded.
            object[] objects = new object[] { message };
            var msgEx = JsonConvert.DeserializeObject<HtmlMqttNotify.Components.TransData.MqttMessage>(message);
            if (msgEx != null && msgEx.toObject == "32")
            {
                if (msgEx.delStatus == "1")
                {
                    bound.deleteTemplate(msgEx.templateId);
                }
                else
                {
                    bound.cloudTemplateUpdate(msgEx.templateId);
                }
                return;
            }
            else if (msgEx != null && msgEx.toObject == "03")
            {
                var data = bound.setGoodsCount(msgEx.list);
                msgEx.list = data;
                objects = new object[] { JsonConvert.SerializeObject(msgEx) };
            }
            //MQTT消息处理
            browser.ExecuteScriptAsync("MQTTMessage", objects);
            bound.setMqttTime();
        }

        /// <summary>
        /// MQTT连接状态
        /// </summary>
        /// <param name="connected"></param>
        private void MqttNotify_OnConnectStateChange(bool connected)
        {
            // The page receives "1" for connected and "0" for disconnected.
            object[] objects = new object[] { connected ? "1" : "0" };
            browser.ExecuteScriptAsync("MQTTConnectState", objects);
        }

        /// <summary>
        /// 扫码枪
        /// </summary>

        private void Listener_ScanerEvent(CashRegisterApp.Common.Drivers.ScanerHook.ScanerCodes codes)
        {
            // Scans are dropped while minimised, and results shorter than 5 characters are
            // ignored. "1234" is discarded and "12345" reaches the page's ScanerEvent.
            if (IsIconic(this.Handle))
            {
                Log.Write(LogType.dev, "程序最小化不执行扫码枪数据", string.Format("Result={0}", codes.Result));
                return;
            }
            if (codes.Result.Length < 5)
            {
                return;
            }

            Log.Write(LogType.dev, "扫码枪数据", string.Format("KeyDownCount={0},message={1},paramH={2},paramL={3},CurrentChar={4},Result={5},isShift={6},CurrentKey={7}",
            codes.KeyDownCount, codes.Event.message, codes.Event.paramH, codes.Event.paramL, codes.CurrentChar, codes.Result, codes.isShift, codes.CurrentKey));
            object[] objects = new object[] { codes.Result };
            browser.ExecuteScriptAsync("ScanerEvent", objects);
        }

        private void CefKeyboardHandler_ScanerEvent(CefKeyboardHandler.ScanerCodes codes)
        {
            // Same rules as the global hook: dropped while minimised, and anything under 5
            // characters is ignored.
            if (IsIconic(this.Handle))
            {
                Log.Write(LogType.dev, "程序最小化不执行扫码枪数据", string.Format("Result={0}", codes.Result));
                return;
            }
            if (codes.Result.Length < 5)
            {
                return;
            }
            Log.Write(LogType.dev, "扫码枪数据", string.Format("Result={0}", codes.Result));
            object[] objects = new object[] { codes.Result };
            browser.ExecuteScriptAsync("ScanerEvent", objects);
        }

        /// <summary>
        /// 称
        /// </summary>
        /// <param name="message"></param>
        private void Weigher_OnWeigher(string message)
        {
            // Weight readings arriving while loading or before the browser is ready are discarded,
            // not queued.
            if (loading)
            {
                return;
            }
            if (!browser.IsBrowserInitialized)
            {
                return;
            }
            object[] objects = new object[] { message };
            browser.ExecuteScriptAsync("WeigherEvent", objects);
        }

        /// <summary>
        ///  RFID
        /// </summary>
        /// <param name="message"></param>
        private void RFID_OnRFIDScanTab(string message)
        {
            // Dropped under the same conditions as scale readings.
            if (loading)
            {
                return;
            }
            if (!browser.IsBrowserInitialized)
            {
                return;
            }
            object[] objects = new object[] { message };
            browser.ExecuteScriptAsync("RFIDScanTabEvent", objects);
        }
        /// <summary>
        /// 打开调试工具
        /// </summary>
        private void MenuFrm_OnReLoad()
        {
            // The user confirms first. Nothing happens while loading or before the browser is
            // ready. bound.zhSave runs either way, and DevTools opens only when Config.logStatus
            // is set.
            if (MessageBox.Show("是否打开调试工具", "系统提醒", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
            {
                if (loading)
                    return;
                if (!browser.IsBrowserInitialized)
                    return;

                bound.zhSave();

                if (Config.logStatus)
                {
                    browser.ShowDevTools();
                }
            }
        }

        /// <summary>
        /// 浏览器获取焦点
        /// </summary>
        private void MenuFrm_OnFocus()
        {
            if (loading)
                return;
            if (!browser.IsBrowserInitialized)
                return;
            // Focus goes to the browser host directly so keyboard input reaches the page.
            browser.GetBrowser().GetHost().SetFocus(true);
        }
        /// <summary>
        /// 平板触发
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        private void TabletFrm_OnTablet(string type, string message)
        {
            if (loading)
                return;
            if (!browser.IsBrowserInitialized)
                return;
            // Dropped while loading or before the browser is ready; otherwise both strings go to
            // TabletEvent.
            browser.ExecuteScriptAsync("TabletEvent", type, message);
        }
        /// <summary>
        /// 平板显示
        /// </summary>
        /// <param name="show"></param>
        /// <param name="l"></param>
        /// <param name="t"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        private void Bound_OnTabletShow(bool show, int l, int t, int w, int h)
        {
            this.Invoke(new Action(() =>
            {
                if (show)
                {
                    // The tablet window is placed at the left, top, width and height sent by the
                    // page.
                    tabletFrm.ShowFrm(l, t, w, h);
                }
                else
                {
                    tabletFrm.HideFrm();
                }
            }));
        }
        /// <summary>
        /// 文件监视器变更 当有新的页面展示到这里 
        /// </summary>
        /// <param name="args"></param>
        private void FileWatchService_OnFileWatchEvent(String args)
        {
            if (loading)
                return;
            if (!browser.IsBrowserInitialized)
                return;
            // The event text from FileWatchService is passed unchanged to the page's
            // FileWatchEvent, subject to the same loading and readiness checks.
            browser.ExecuteScriptAsync("FileWatchEvent", args);
        }
        /// <summary>
        /// 启动后台服务端口主程序通讯
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string MealActionClient_OnMainServiceRequestAsync(string request)
        {
            // Returns MainAppServiceManger's answer unchanged to the meal service client.
            return MainAppServiceManger.MainAppRequestAsync(request);
        }
        /// <summary>
        /// 启动后台服务端口主程序通讯
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string MealActionClient_OnMainServiceRequest(string request)
        {
            return MainAppServiceManger.MainAppRequest(request);
        }
        /// <summary>
        /// 当前操作系统窗体关闭时执行
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Mono's Application.Exit (called below) raises FormClosing again and has no re-entry guard
            if (closing) return;
            // The first pass stops the scale server, saves meal data, releases the HTTP port,
            // kills the helper processes, closes the camera windows and stops the broadcast
            // responder before exiting.
            closing = true;
            WeigherService.CloseServer();
            MainAppServiceManger.SaveMealData();//关闭时保存数据到文件
            MainAppServiceManger.StopHttpService();//关闭网络服务器监听端口
            KillNetPrinter();//关闭网络服务器打印端口
            KillMealService();
            KillMTScaleKey();
            if (frmFace != null)
                frmFace.Close();
            if (camAddGoodsFrm != null)
                camAddGoodsFrm.Close();
            BroadcastResponder.Instance.Stop();
            Application.Exit();
        }
        /// <summary>
        /// 当前操作系统完全关闭时执行
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The close time is stored in CommCacheData. The save, stop and kill steps from
            // OnFormClosing are repeated. KillTerminalApp comes last because the only process it
            // matches is this one.
            CommCacheData.setItem("closeTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));//保存应用关闭时间
            MainAppServiceManger.SaveMealData();//关闭时保存数据到文件
            MainAppServiceManger.StopHttpService();//关闭网络服务器监听端口
            KillNetPrinter();//关闭网络服务器打印端口
            KillMealService();
            KillMTScaleKey();
            KillTerminalApp();
        }

        private void reStart()
        {
            try
            {
                // The current process id is stored as process/lastPid in saas_cfg.ini before the
                // relaunch script is written.
                var helper = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini");
                helper.WriteIniFile("process", "lastPid", System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            }
            catch { }
            StringBuilder cmdScriptBuilder = new StringBuilder();
            cmdScriptBuilder.AppendLine("@echo off");
            // A single ping to the loopback address gives a short pause before the new instance
            // starts. The script runs hidden from the application folder.
            cmdScriptBuilder.AppendLine("ping -n 1 127.1 >nul");
            cmdScriptBuilder.AppendLine("start CashRegisterApp.exe -1");//-1表示重启
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\start.bat", cmdScriptBuilder.ToString());
            var startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\start.bat";
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo = startInfo;
            proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            proc.Start();
        }

        /// <summary>
        /// 关闭终端程序
        /// </summary>
        /// <returns></returns>
        public static bool KillTerminalApp()
        {
            bool blStatus = true;
            Process[] pArray = Process.GetProcesses();
            // Scans from the last process to the first. The name must be cashregisterapp and the
            // Id must equal this process's Id. The finally block waits up to 3 seconds and logs
            // the result even when Kill threw and the loop continues. It returns true when nothing
            // matched.
            for (int i = pArray.Length - 1; i > -1; i--)
            {
                if ((pArray[i].ProcessName.ToLower().Equals("cashregisterapp")) && pArray[i].Id == Process.GetCurrentProcess().Id)
                {
                    bool blStatusEx = false;
                    string processName = pArray[i].ProcessName;
                    try
                    {
                        pArray[i].Kill();
                    }//会出现拒绝访问该进程的进程句柄，只需要直接跳过就好了 
                    catch { continue; }
                    finally
                    {
                        blStatusEx = pArray[i].WaitForExit(3000);//等3秒如果还没有关闭那么返回false

                        if (blStatusEx == false)
                        {
                            Log.Write(LogType.异常, "程序退出", string.Format("【关闭终端】关闭进程{0}失败", processName));
                        }
                        else
                        {
                            Log.Write(LogType.正常, "程序退出", string.Format("【关闭终端】关闭进程{0}成功", processName));
                        }
                    }

                    return blStatusEx;
                }
            }
            return blStatus;
        }
        /// <summary>
        /// 关闭网络打印服务
        /// </summary>
        /// <returns></returns>
        public static void KillNetPrinter()
        {
            Process[] pArray = Process.GetProcesses();
            for (int i = pArray.Length - 1; i > -1; i--)
            {
                // Matches every process whose name starts with cashregisterappnp, not just the
                // first one. Each is killed, given up to 3 seconds to exit and logged.
                if ((pArray[i].ProcessName.ToLower().StartsWith("cashregisterappnp")))
                {
                    string processName = pArray[i].ProcessName;
                    try
                    {
                        pArray[i].Kill();
                    }//会出现拒绝访问该进程的进程句柄，只需要直接跳过就好了 
                    catch { }
                    finally
                    {
                        if (pArray[i].WaitForExit(3000) == false)//等3秒如果还没有关闭那么返回false)
                        {
                            Log.Write(LogType.异常, "程序退出", string.Format("【关闭终端】关闭进程{0}失败", processName));
                        }
                        else
                        {
                            Log.Write(LogType.正常, "程序退出", string.Format("【关闭终端】关闭进程{0}成功", processName));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 关闭餐饮服务
        /// </summary>
        /// <returns></returns>
        public static bool KillMealService()
        {
            bool blStatus = true;
            Process[] pArray = Process.GetProcesses();
            for (int i = pArray.Length - 1; i > -1; i--)
            {
                // Matches the exact name cashregisterappmealservice and returns after the first
                // match with whether it exited within 3 seconds. It returns true when none is
                // running.
                if ((pArray[i].ProcessName.ToLower().Equals("cashregisterappmealservice")))
                {
                    bool blStatusEx = false;
                    string processName = pArray[i].ProcessName;
                    try
                    {
                        pArray[i].Kill();
                    }//会出现拒绝访问该进程的进程句柄，只需要直接跳过就好了 
                    catch { continue; }
                    finally
                    {
                        blStatusEx = pArray[i].WaitForExit(3000);//等3秒如果还没有关闭那么返回false
                        if (blStatusEx == false)
                        {
                            Log.Write(LogType.异常, "程序退出", string.Format("【关闭终端】关闭进程{0}失败", processName));
                        }
                        else
                        {
                            Log.Write(LogType.正常, "程序退出", string.Format("【关闭终端】关闭进程{0}成功", processName));
                        }
                    }

                    return blStatusEx;
                }
            }
            return blStatus;
        }
        /// <summary>
        /// 关闭称重键盘模拟
        /// </summary>
        /// <returns></returns>
        public static bool KillMTScaleKey()
        {
            bool blStatus = true;
            Process[] pArray = Process.GetProcesses();
            for (int i = pArray.Length - 1; i > -1; i--)
            {
                // Same pattern for mtscalekey: first exact match only, a 3-second wait, and true
                // when nothing matched.
                if ((pArray[i].ProcessName.ToLower().Equals("mtscalekey")))
                {
                    bool blStatusEx = false;
                    string processName = pArray[i].ProcessName;
                    try
                    {
                        pArray[i].Kill();
                    }//会出现拒绝访问该进程的进程句柄，只需要直接跳过就好了 
                    catch { continue; }
                    finally
                    {
                        blStatusEx = pArray[i].WaitForExit(3000);//等3秒如果还没有关闭那么返回false
                        if (blStatusEx == false)
                        {
                            Log.Write(LogType.异常, "程序退出", string.Format("【关闭终端】关闭进程{0}失败", processName));
                        }
                        else
                        {
                            Log.Write(LogType.正常, "程序退出", string.Format("【关闭终端】关闭进程{0}成功", processName));
                        }
                    }

                    return blStatusEx;
                }
            }
            return blStatus;
        }
        /// <summary>
        /// 避免直接拿无主控件实例检查 Control.InvokeRequired - 指定主控件执行
        /// </summary>
        /// <param name="control"></param>
        /// <param name="code"></param>
        private static void UIThread(Control control, Action code)
        {
            // Off-thread calls are queued with BeginInvoke and return at once. On the control's
            // own thread, the action runs immediately.
            if (control.InvokeRequired)
            {
                control.BeginInvoke(code);
            }
            else
            {
                code();
            }
        }

        public static void DeleteDir(string srcPath)
        {
            try
            {
                // Removes the folder's files and subfolders but keeps the folder itself. The first
                // error stops the loop and is swallowed, so later entries may remain.
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, then the form.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets borderless style, manual placement and a 10x10 client size. The constructor then
        /// replaces the size and title with the screen size and configured name.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrm));
            this.SuspendLayout();
            // 
            // MainFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(243, 243, 243);
            this.ClientSize = new System.Drawing.Size(10, 10);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = RenriTecConfig.zh("富掌柜收银");
            this.ResumeLayout(false);
        }
    }
}
