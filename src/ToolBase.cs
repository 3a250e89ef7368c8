/*
 * Base for job tools: Cthread sets job and calls ExeModule on each tool in turn.
 */
using System;

namespace ZenviNo
{
    [Serializable]
    public abstract class ToolBase
    {
        internal Cthread job;

        public abstract bool ExeModule();

        public Cthread GetJob()
        {
            return job;
        }
    }
}
