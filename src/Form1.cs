using System.Windows.Forms;

namespace WatermarkDeamon
{
    /// <summary>
    /// The program's form type, kept by Daemon.
    /// </summary>
    public class Form1 : Form
    {
    }
}
