/*
 * Sets the Windows Forms rendering defaults, then loads Globals.Settings and the shared
 * SelectableFolder before FrmMain is made, because its constructor reads those settings, and runs
 * that window.
 */
using System;
using System.Windows.Forms;
using PribeZa.Tools;

namespace PribeZa
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Globals.LoadSettings();
            Globals.SelectableFolder = new SelectableFolder();
            Application.Run(new Forms.FrmMain());
        }
    }
}
