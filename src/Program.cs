/*
 * Entry point: runs the main window on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace ZenviNo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new UI_Tool());
        }
    }
}
