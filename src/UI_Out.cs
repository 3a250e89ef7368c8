/*
 * Output list: the most recently built instance is kept in M_instance, and each Output line is
 * coloured and scrolled into view.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZenviNo
{
    public class UI_Out : ListView
    {
        public static UI_Out M_instance;

        public UI_Out()
        {
            M_instance = this;
            View = View.List;
        }

        public void Output(string text, Color color)
        {
            Items.Add(new ListViewItem(text) { ForeColor = color }).EnsureVisible();
        }
    }
}
