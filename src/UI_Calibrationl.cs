/*
 * Calibration window for one Calibration tool. A link box picks the job output named in
 * tool.Linkstring, and two buttons load a folder of images and run calibration. Captioned boxes
 * show the tool's plate and camera settings above empty result fields. Edits reach the tool only
 * when Calibrate parses them, while the link box writes its choice back at once. The most recently
 * built window is kept in Instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenviNo
{
    public class UI_Calibrationl : Form
    {
        public static UI_Calibrationl Instance;
        internal LinkControls linkControls1;
        internal HWindow_Final hWindow_Final1 = new HWindow_Final { Dock = DockStyle.Fill };
        internal DataGridView dataGridView1 = new DataGridView { Size = new Size(380, 120), AllowUserToAddRows = false };
        internal CTextBox cTextBox1, cTextBox2, cTextBox3, cTextBox4, cTextBox5, cTextBox6, cTextBox7,
            cTextBox9 = new CTextBox("Z(mm)"), cTextBox10 = new CTextBox("Y(mm)"), cTextBox11 = new CTextBox("X(mm)"),
            cTextBox12 = new CTextBox("图像宽"), cTextBox13 = new CTextBox("中心X"), cTextBox14 = new CTextBox("焦距(mm)"), cTextBox15 = new CTextBox("像元宽(um)"),
            cTextBox16 = new CTextBox("图像高"), cTextBox17 = new CTextBox("中心Y"), cTextBox18 = new CTextBox("畸变系数"), cTextBox19 = new CTextBox("像元高(um)"),
            cTextBox20 = new CTextBox("Z旋转(度)"), cTextBox21 = new CTextBox("Y旋转(度)"), cTextBox22 = new CTextBox("X旋转(度)");
        private readonly Calibration tool;

        public UI_Calibrationl(Calibration tool)
        {
            Instance = this;
            this.tool = tool;
            Text = "标定板标定";
            Size = new Size(1000, 700);
            // SelectedItem is set after the items are loaded, so a saved link that is not among
            // the job's current HImage outputs leaves the box empty.
            linkControls1 = new LinkControls(tool.GetJob(), DataType.HImage) { SelectedItem = tool.Linkstring };
            linkControls1.SelectedIndexChanged += (sender, e) => tool.Linkstring = linkControls1.Text;
            dataGridView1.Columns.Add("number", "序号");
            dataGridView1.Columns.Add("name", "文件名");
            Button load = new Button { Text = "加载图像" }, calibrate = new Button { Text = "标定" };
            load.Click += (sender, e) => tool.LoadImageFromDirectory();
            calibrate.Click += (sender, e) => Calibrate();
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 400, AutoScroll = true };
            // Controls appear in the listed order. Calibrate never reads the result boxes back.
            panel.Controls.AddRange(new Control[] { linkControls1, load, calibrate, dataGridView1,
                cTextBox1 = new CTextBox("像元宽(um)", tool.pixelW), cTextBox2 = new CTextBox("像元高(um)", tool.pixelH), cTextBox3 = new CTextBox("焦距(mm)", tool.f),
                cTextBox4 = new CTextBox("X方向点数", tool.XNum), cTextBox5 = new CTextBox("Y方向点数", tool.YNum), cTextBox6 = new CTextBox("点间距(mm)", tool.span),
                cTextBox7 = new CTextBox("直径比", tool.radiusDistanceRaute), new Label { Text = "标定结果", Width = 380 },
                cTextBox15, cTextBox19, cTextBox14, cTextBox18, cTextBox13, cTextBox17, cTextBox12, cTextBox16, cTextBox11, cTextBox10, cTextBox9, cTextBox22, cTextBox21, cTextBox20 });
            // Added before the panel, so the panel docks to the right first and the image window
            // fills what remains.
            Controls.Add(hWindow_Final1);
            Controls.Add(panel);
        }

        internal void Calibrate()
        {
            // Fields are assigned one at a time. If a later box fails to parse, the earlier fields
            // keep their new values, Calibrationtool is skipped, and the exception goes only to
            // error.log.
            try
            {
                // double.Parse follows the current culture, so the decimal separator typed must
                // match it.
                tool.pixelW = double.Parse(cTextBox1.TextStr);
                tool.pixelH = double.Parse(cTextBox2.TextStr);
                tool.f = double.Parse(cTextBox3.TextStr);
                tool.XNum = int.Parse(cTextBox4.TextStr);
                tool.YNum = int.Parse(cTextBox5.TextStr);
                tool.span = double.Parse(cTextBox6.TextStr);
                tool.radiusDistanceRaute = double.Parse(cTextBox7.TextStr);
                tool.Calibrationtool();
            }
            catch (Exception e)
            {
                Log.SaveError(e);
            }
        }
    }
}
