/*
 * Captioned text field: a 95-pixel label with a 90-pixel text box beside it, read and written
 * through TextStr. A null value shows as an empty box.
 */
using System.Windows.Forms;

namespace ZenviNo
{
    public class CTextBox : UserControl
    {
        private readonly TextBox textBox = new TextBox { Left = 95, Width = 90 };

        public CTextBox(string caption, object value = null)
        {
            Size = new System.Drawing.Size(190, 26);
            Controls.Add(new Label { Text = caption, Top = 3, Width = 95 });
            Controls.Add(textBox);
            TextStr = "" + value;
        }

        public string TextStr
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }
    }
}
