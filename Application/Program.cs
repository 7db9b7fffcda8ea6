/*
 * Enables visual styles and runs the main window on a single-threaded apartment thread until it
 * closes.
 */
using System;
using Inside.TrocaUnidade.Application.Views;

namespace Inside.TrocaUnidade.Application
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new FrmMain());
        }
    }
}
