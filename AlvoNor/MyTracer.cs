/*
 * Keeps a static on/off trace log. DebugOn creates the folder and a MyTraceListener on
 * AlvoNor.log, and sets the flag only after both succeed. WriteLine does nothing while the flag is
 * off; otherwise it writes to Trace and to the listener. DebugOff clears the flag and closes the
 * listener but keeps the reference, so a later DebugOn creates a new listener.
 */
using System.Diagnostics;
using System.IO;
using System;

namespace AlvoNor
{
    public class MyTracer
    {
        static MyTraceListener myListener = null;
        static bool bOn = false;
        static string DebugInfoFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Sollano\AlvoNor\_debuginfo";

        public static bool IsDebugMode()
        {
            return (MyTracer.bOn);
        }

        public static void DebugOn()
        {
            try
            {
                Directory.CreateDirectory(MyTracer.DebugInfoFolder);
                MyTracer.myListener = new MyTraceListener(DebugInfoFolder + @"\AlvoNor.log");

                // If an IOException occurs, the flag stays false, so WriteLine stays silent.
                MyTracer.bOn = true;
            }
            catch (IOException)
            {   }
        }

        public static void WriteLine(string message)
        {
            if (!MyTracer.bOn)
            {
                return;
            }
            
            Trace.WriteLine(message);
            MyTracer.myListener.WriteLine(message);
        }

        public static void DebugOff()
        {
            MyTracer.bOn = false;
            if (myListener != null)
            {
                myListener.Close();
            }
        }
    }
}
