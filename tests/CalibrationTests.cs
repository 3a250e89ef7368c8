/*
 * xUnit tests that drive the real windows. Each test builds a fresh main window and calibration
 * form, writes generated images into a temp folder and loads them through the tool. Meanwhile a
 * timer clicks the default button of any dialog that appears and records message-box text.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenviNo;

public class CalibrationTests
{
    private readonly Calibration tool;
    private readonly UI_Calibrationl form;
    private string message;

    public CalibrationTests()
    {
        // jobs is static, so it is cleared before UI_Tool adds its job, which leaves that job at
        // index 0.
        Cthread.jobs.Clear();
        new UI_Tool().Show();
        tool = (Calibration)Cthread.jobs[0].tools[0];
        form = new UI_Calibrationl(tool);
        form.Show();
    }

    private void Load(params string[] images)
    {
        // GetTempFileName creates a uniquely named file; it is deleted so that a folder can take
        // the name.
        string folder = Path.GetTempFileName();
        File.Delete(folder);
        Directory.CreateDirectory(folder);
        // A non-image file that the first test expects not to be listed.
        File.WriteAllText(Path.Combine(folder, "a.txt"), "");
        foreach (string file in images)
        {
            using (Bitmap image = new Bitmap(320, 240))
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                // Only plate.png gets marks: a 7 by 7 grid of 9-pixel squares at a 20-pixel pitch,
                // centred at (170, 130).
                for (int i = 0; file == "plate.png" && i < 49; i++)
                {
                    graphics.FillRectangle(Brushes.Black, 106 + i % 7 * 20, 66 + i / 7 * 20, 9, 9);
                }
                image.Save(Path.Combine(folder, file));
            }
        }
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", folder);
        Accept(tool.LoadImageFromDirectory);
    }

    private void Accept(Action call)
    {
        // A WinForms timer ticks on this thread, so it still fires inside the modal loop of any
        // dialog that call() opens.
        using (Timer timer = new Timer { Interval = 300, Enabled = true })
        {
            timer.Tick += (sender, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open.AcceptButton != null).ToList())
                {
                    // Only some message box forms have the private msgbox_text field; when it is
                    // absent, message keeps its previous value.
                    message = (string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(open) ?? message;
                    open.AcceptButton.PerformClick();
                }
            };
            call();
        }
    }

    [Fact]
    public void LoadImageFromDirectoryListsTheImagesByKey()
    {
        Load("b.png", "c.png");
        DataGridViewRow[] rows = form.dataGridView1.Rows.Cast<DataGridViewRow>().ToArray();
        Assert.Equal(new[] { "1", "2" }, tool.D_images.Keys);
        Assert.Equal(new object[] { 1, 2 }, rows.Select(row => row.Cells[0].Value));
        Assert.Equal(new object[] { "b.png", "c.png" }, rows.Select(row => row.Cells[1].Value).OrderBy(name => name));
        Assert.Same(tool.D_images["1"], form.hWindow_Final1.HalconWindow.Image);
        Load();
        Assert.Empty(tool.D_images);
        Assert.Empty(form.dataGridView1.Rows);
    }

    [Fact]
    public void CalibrateComputesTheCameraAndPoseOrWarnsAboutMissingMarks()
    {
        Load("plate.png");
        form.cTextBox3.TextStr = "50";
        form.Calibrate();
        // The mark grid centre (170, 130) is 10 px right of and below the image centre (160, 120),
        // so X and Y both come out 1.875.
        Assert.Equal(new[] { "320", "240", "160", "120", "4261.36364", "1.875", "1.875", "0" },
            new[] { form.cTextBox12, form.cTextBox16, form.cTextBox13, form.cTextBox17, form.cTextBox9, form.cTextBox11, form.cTextBox10, form.cTextBox20 }.Select(box => box.TextStr));
        Load("blank.png");
        Accept(form.Calibrate);
        Assert.Equal("标定失败，Mark点识别失败，图像名：图像1", message);
        // A failed calibration must leave the previous results in place.
        Assert.Equal("4261.36364", form.cTextBox9.TextStr);
    }

    [Fact]
    public void RunningTheJobShowsTheLinkedImageOrReportsAMissingLink()
    {
        Load("image.png");
        UI_Tool.M_instance.LoadImage(Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR") + "/image.png");
        UI_Tool.M_instance.RunJob();
        ListViewItem line = UI_Out.M_instance.Items.Cast<ListViewItem>().Last();
        Assert.Equal(new object[] { "获取图像失败", Color.Red, null }, new object[] { line.Text, line.ForeColor, tool.h_image });
        form.linkControls1.DroppedDown = true;
        form.linkControls1.SelectedItem = "图像";
        // BeforeSelect cancels selecting a child node, so the job node stays selected and RunJob
        // still finds the job.
        UI_Tool.M_instance.jobView.SelectedNode = UI_Tool.M_instance.jobView.Nodes[0].Nodes[0];
        UI_Tool.M_instance.RunJob();
        Assert.Same(Cthread.jobs[0].outputs["图像"], tool.h_image);
        Assert.Same(tool.h_image, form.hWindow_Final1.HalconWindow.Image);
    }
}
