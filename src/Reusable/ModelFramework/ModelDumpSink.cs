using System.Diagnostics;
using System.Text;

namespace Vector.Reusable.ModelFramework
{
    /// <summary>
    /// Receives the lines of a model dump.
    /// </summary>
    internal interface IModelDumpSink
    {
        void DumpLine(string line);
    }

    /// <summary>
    /// Writes each dump line to Trace.
    /// </summary>
    internal class TraceModelDumpSink : IModelDumpSink
    {
        public void DumpLine(string line)
        {
            Trace.WriteLine(line);
        }
    }

    /// <summary>
    /// Collects the dump lines into one string, one line each.
    /// </summary>
    internal class CollectToStringDumpSink : IModelDumpSink
    {
        private readonly StringBuilder mBuilder = new StringBuilder();

        public void DumpLine(string line)
        {
            mBuilder.AppendLine(line);
        }

        public string GetString()
        {
            return mBuilder.ToString();
        }
    }
}
