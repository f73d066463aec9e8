/*
 * Empty borderless form that starts minimized, with no icon or taskbar entry.
 */
using System.Windows.Forms;

namespace CashRegisterApp
{
    public partial class SecondScreenFrm : Form
    {
        public SecondScreenFrm()
        {
            InitializeComponent();
        }
    }
}
