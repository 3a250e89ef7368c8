/*
 * Appends the time and the full exception text, stack trace included, to error.log in the startup
 * folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZenviNo
{
    public static class Log
    {
        public static void SaveError(Exception ex)
        {
            File.AppendAllText(Application.StartupPath + "\\error.log", DateTime.Now + " " + ex + Environment.NewLine);
        }
    }
}
