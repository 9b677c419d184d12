using System;
using System.Windows.Forms;

namespace SP49DevBoardGUI
{
    static class Program
    {
        /// <summary>
        /// Starts the program with its one window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
