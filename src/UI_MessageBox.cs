/*
 * Shows a message box captioned as a warning for Warm, otherwise as a tip.
 */
using System.Windows.Forms;

namespace ZenviNo
{
    public class UI_MessageBox
    {
        public static UI_MessageBox Instance = new UI_MessageBox();

        public void MessageBoxShow(string text, TipType type)
        {
            MessageBox.Show(text, type == TipType.Warm ? "警告" : "提示");
        }
    }
}
