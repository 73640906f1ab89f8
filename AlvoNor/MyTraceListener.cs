/*
 * Logs trace output to a file: the constructor empties it, then each Write or WriteLine appends
 * one timestamped entry, reopening and closing the file per call so no handle stays open.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AlvoNor
{
    class MyTraceListener : TextWriterTraceListener
    {
        private TextWriter sw;
        private string logPath;

        public MyTraceListener(string s)
        {
            logPath = s;
            // Opening without append empties any existing file before logging starts.
            sw = new StreamWriter(logPath);
            sw.Close();
            sw = null;
        }

        public override void Write(string s)
        {
            if (sw == null)
            {
                sw = new StreamWriter(logPath, true);
            }
            // Ends the entry with a comma, not a newline.
            sw.Write("[" + System.DateTime.Now + "] " + s + ",");
            sw.Close();
            sw = null;
        }

        public override void WriteLine(string s)
        {
            if (sw == null)
            {
                sw = new StreamWriter(logPath, true);
            }
            sw.WriteLine("[" + System.DateTime.Now + "] " + s);
            sw.Close();
            sw = null;
        }


        /// <summary>
        /// Nothing to release here, since every write closes its own writer.
        /// </summary>
        public override void Close()
        {
        }


        ~MyTraceListener()
        {
            Close();
        }
    }
}
