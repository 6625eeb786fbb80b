/*
 * Runs the Windows Forms message loop around a new MainWindow until it closes.
 */
using System;
using System.Windows.Forms;

namespace PccPlus.WinApplication
{
    public class Startup
    {
        /// <summary>
        /// Windows Forms needs the UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            System.Windows.Forms.Application.Run(new PccPlus.UI.MainWindow());
        }
    }
}
