/*
 * Shows one device row keyed by the IP text in lab_Text, which every status check compares
 * against. The row shows sync state and whether its IP is DeviceMng.devices.mainip. Its buttons
 * raise OnUnitEvent with that IP and an action.
 */
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// Action a row reports to its subscriber. Show can only come from the local machine's row,
    /// since its button is hidden elsewhere.
    /// </summary>
    public enum UnitEventType
    {
        Show = 0,
        Add = 1,
        Delete = 2
    }

    //  设备控件
    public partial class UCDevice : UserControl
    {
        public event UCDevoceEventHandler OnUnitEvent;

        public UCDevice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The IP is set first because the visibility check and SetSyncStatus both compare against
        /// lab_Text. Status 0 starts with the sync badge hidden.
        /// </summary>
        public UCDevice(string ip)
        {
            InitializeComponent();
            this.lab_Text.Text = ip;

            btn_Show.Visible = DeviceMng.local_ip == ip;

            SetSyncStatus(0);
        }

        /// <summary>
        /// A value of 0 or below hides the sync badge and 2 shows the green done state. Any other
        /// positive value, such as 1 or 3, shows the grey pending state. The main/backup badge is
        /// recomputed from mainip on every call.
        /// </summary>
        public void SetSyncStatus(int sync_status)
        {
            this.pnl_sync.Visible = sync_status > 0;
            this.lab_online.Text = sync_status == 2 ? "已同步" : "待同步";
            this.lab_online.BackColor = sync_status == 2 ? Color.LightGreen : Color.FromArgb(150, 150, 150);
            this.lab_online.ForeColor = sync_status == 2 ? Color.FromArgb(74, 74, 74) : Color.White;


            this.lab_main.Text = DeviceMng.devices.mainip == this.lab_Text.Text ? "主机" : "副机";
            this.lab_main.BackColor = DeviceMng.devices.mainip == this.lab_Text.Text ? Color.LightGreen : Color.FromArgb(150, 150, 150);
            this.lab_main.ForeColor = DeviceMng.devices.mainip == this.lab_Text.Text ? Color.FromArgb(74, 74, 74) : Color.White;
        }

        /// <summary>
        /// Only the main device's row changes, and its link state overwrites the badge text
        /// SetSyncStatus last set.
        /// </summary>
        public void SetMainLinkStatus(bool link_status)
        {
            if (DeviceMng.devices.mainip == this.lab_Text.Text)

            {
                this.pnl_sync.Visible = true;
                this.lab_online.Text = link_status ? "已连接" : "未连接";
                this.lab_online.BackColor = link_status ? Color.LightGreen : Color.FromArgb(150, 150, 150);
                this.lab_online.ForeColor = link_status ? Color.FromArgb(74, 74, 74) : Color.White;
            }
        }

        public void RefreshLocalIpMatch()
        {
            btn_Show.Visible = DeviceMng.local_ip == this.lab_Text.Text;
        }

        private void btn_Show_Click(object sender, EventArgs e)
        {
            if (OnUnitEvent != null)
            {
                OnUnitEvent(this.lab_Text.Text, UnitEventType.Show);
            }
        }

        private void btn_Ctrl_Add_Click(object sender, EventArgs e)
        {
            if (OnUnitEvent != null)
            {
                OnUnitEvent(this.lab_Text.Text, UnitEventType.Add);
            }
        }

        private void btn_Ctrl_Del_Click(object sender, EventArgs e)
        {
            if (OnUnitEvent != null)
            {
                OnUnitEvent(this.lab_Text.Text, UnitEventType.Delete);
            }
        }

        /// <summary>
        /// The sender argument receives the row's IP string, not the control.
        /// </summary>
        public delegate void UCDevoceEventHandler(object sender, UnitEventType eventType);
    }
}
