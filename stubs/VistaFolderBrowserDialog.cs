// Stand-in for Ookii.Dialogs.WinForms: hands on to WinForms' FolderBrowserDialog.
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    public class VistaFolderBrowserDialog
    {
        /// <summary>
        /// Plain fields here, where Ookii exposes these as properties.
        /// </summary>
        public string SelectedPath, Description;

        public DialogResult ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = SelectedPath, Description = Description })
            {
                DialogResult result = dialog.ShowDialog();
                SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
