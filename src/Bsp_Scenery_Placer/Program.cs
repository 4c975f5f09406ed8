/*
 * Runs MainForm as the app's window on an STA thread, with visual styles.
 */
using System;
using System.Windows.Forms;

namespace Bsp_Scenery_Placer
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
