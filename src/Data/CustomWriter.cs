/*
 * Collects every Newtonsoft.Json trace message in memory and, after each message, writes the whole
 * accumulated log to the file at the given path.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Data
{
    class CustomWriter : ITraceWriter
    {
        private string log;
        private string path;

        public CustomWriter(string path)
        {
            this.path = path;
            log = "";
        }

        public System.Diagnostics.TraceLevel LevelFilter
        {
            // Verbose is the lowest filter, so Newtonsoft passes messages of every level to Trace.
            get { return System.Diagnostics.TraceLevel.Verbose; }
        }

        public void Trace(System.Diagnostics.TraceLevel level, string message, Exception ex)
        {

            log += message + "\n";
            System.IO.File.WriteAllText(path, log);
        }
    }
}
