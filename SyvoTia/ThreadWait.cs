using System.Windows.Forms;

namespace SyvoTia
{
    /// <summary>
    /// The wait dialog BrilaTra shows while an upgrade check runs.
    /// </summary>
    public partial class ThreadWait : Form
    {
        public ThreadWait()
        {
            InitializeComponent();
        }
    }
}
