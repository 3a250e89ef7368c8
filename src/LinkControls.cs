/*
 * Drop-down list of a job's output names of one data type. It is refreshed each time it opens, so
 * newly added outputs appear.
 */
using System;
using System.Windows.Forms;

namespace ZenviNo
{
    public class LinkControls : ComboBox
    {
        internal DataType DataType;
        private readonly Cthread job;

        public LinkControls(Cthread job, DataType type)
        {
            this.job = job;
            DataType = type;
            DropDownStyle = ComboBoxStyle.DropDownList;
            LoadOutPuts();
        }

        protected override void OnDropDown(EventArgs e)
        {
            LoadOutPuts();
            base.OnDropDown(e);
        }

        private void LoadOutPuts()
        {
            object selected = SelectedItem;
            Items.Clear();
            Items.AddRange(job.OutPutNames(DataType).ToArray());
            // Restores the earlier choice; if that name is no longer listed, the box is left with
            // no selection.
            SelectedItem = selected;
        }
    }
}
