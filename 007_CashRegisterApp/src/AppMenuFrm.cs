/*
 * Nearly invisible (opacity 0.01), borderless, top-most form with no taskbar entry that serves as
 * a hidden trigger area. While it is shown, a 30-second timer raises OnFocus. Each double-click
 * also raises OnFocus, and a third double-click within five seconds raises OnReLoad.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CashRegisterApp
{
    public partial class AppMenuFrm : Form
    {
        public AppMenuFrm()
        {
            InitializeComponent();
        }

        public event ReLoadHandler OnReLoad;

        public event FocusHandler OnFocus;

        /// <summary>
        /// Set once the form is first shown; HideFrm does not reset it.
        /// </summary>
        public bool Inited = false;

        public void ShowFrm()
        {
            Left = 100;
            Top = 0;
            Show();
            Inited = true;
            this.timer1.Enabled = true;
        }

        public void HideFrm()
        {
            timer1.Enabled = false;
            this.Hide();
        }

        public List<DateTime> dateTimes = new List<DateTime>();
        protected override void OnDoubleClick(EventArgs e)
        {
            if (OnFocus != null)
            {
                OnFocus();
            }
            // Drops clicks older than 5 s before counting, e.g. clicks at 0, 2 and 4 s fire a
            // reload, but at 0, 2 and 7 s only two remain.
            dateTimes.RemoveAll(a => (DateTime.Now - a).TotalSeconds > 5);
            dateTimes.Add(DateTime.Now);
            if (dateTimes.Count > 2)
            {
                dateTimes.Clear();
                Exec();
            }
        }

        public delegate void ReLoadHandler();

        public delegate void FocusHandler();

        private void Exec()
        {
            if (OnReLoad != null)
            {
                OnReLoad();
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (OnFocus != null)
            {
                OnFocus();
            }
        }
    }
}
