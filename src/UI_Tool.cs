/*
 * Main window: builds one job holding a Calibration tool and lists it as a tree. The user can load
 * an image into the selected job's outputs and run that job, with messages shown in an output list
 * below.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using HalconDotNet;

namespace ZenviNo
{
    public class UI_Tool : Form
    {
        public static UI_Tool M_instance;
        internal TreeView jobView = new TreeView { Dock = DockStyle.Fill };

        public UI_Tool()
        {
            M_instance = this;
            Text = "ZenviNo";
            Cthread job = new Cthread("流程1", new Calibration());
            TreeNode node = jobView.Nodes.Add(job.jobName);
            // Each tool type must carry DisplayNameAttribute, or this line throws. The tool is
            // kept in the node's Tag so a double-click can open it.
            job.tools.ForEach(tool => node.Nodes.Add(tool.GetType().GetCustomAttribute<DisplayNameAttribute>().DisplayName).Tag = tool);
            jobView.ExpandAll();
            jobView.SelectedNode = jobView.Nodes[0];
            // Only root nodes can be selected, so the selected node's text is always a job name
            // for SelectedJob.
            jobView.BeforeSelect += (sender, e) => e.Cancel = e.Node.Parent != null;
            jobView.NodeMouseDoubleClick += (sender, e) => { if (e.Node.Tag is Calibration tool) new UI_Calibrationl(tool).Show(); };
            OpenFileDialog dialog = new OpenFileDialog { Filter = "图像|*.jpg;*.bmp;*.png;*.tif" };
            ToolStrip bar = new ToolStrip();
            bar.Items.Add("加载图像", null, (sender, e) => { if (dialog.ShowDialog() == DialogResult.OK) LoadImage(dialog.FileName); });
            bar.Items.Add("运行", null, (sender, e) => RunJob());
            // Controls added later dock first: the toolbar takes the top, the output list the
            // bottom, and the tree the rest.
            Controls.Add(jobView);
            Controls.Add(new UI_Out { Dock = DockStyle.Bottom });
            Controls.Add(bar);
        }

        private Cthread SelectedJob()
        {
            return Cthread.FindJobByName(jobView.SelectedNode.Text);
        }

        internal void LoadImage(string fileName)
        {
            try
            {
                HImage image = new HImage();
                image.ReadImage(fileName);
                SelectedJob().outputs["图像"] = image;
            }
            catch (Exception e)
            {
                Log.SaveError(e);
            }
        }

        internal void RunJob()
        {
            SelectedJob().Run();
        }
    }
}
