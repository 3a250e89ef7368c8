/*
 * Runs a job's tools in order and holds their named outputs. Every new job registers itself in the
 * static jobs list, where the UI finds it by name. Each tool gets a back-reference to its job.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenviNo
{
    public class Cthread
    {
        internal static List<Cthread> jobs = new List<Cthread>();
        internal string jobName;
        internal List<ToolBase> tools;
        internal Dictionary<string, object> outputs = new Dictionary<string, object>();

        public Cthread(string name, params ToolBase[] jobTools)
        {
            jobName = name;
            tools = jobTools.ToList();
            tools.ForEach(tool => tool.job = this);
            jobs.Add(this);
        }

        public static Cthread FindJobByName(string name)
        {
            return jobs.Find(job => job.jobName == name);
        }

        internal List<string> OutPutNames(DataType type)
        {
            // Matches on the runtime type name, so an HImage value is listed under DataType.HImage
            // but a subclass of it would not be.
            return outputs.Keys.Where(name => outputs[name].GetType().Name == type.ToString()).ToList();
        }

        public object GeOutPutParamByName(string name, DataType type)
        {
            return outputs[OutPutNames(type).Single(output => output == name)];
        }

        internal void Run()
        {
            tools.ForEach(tool => tool.ExeModule());
        }
    }
}
