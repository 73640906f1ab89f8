using System;
using System.IO;
using AlvoNor;
using Xunit;

namespace AlvoNor.Tests
{
    public class MyTracerTest
    {
        private static string LogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Sollano\AlvoNor\_debuginfo\AlvoNor.log";

        [Fact]
        public void WritesTimedLinesOnlyWhileOn()
        {
            MyTracer.WriteLine("before on");
            MyTracer.DebugOn();
            Assert.True(MyTracer.IsDebugMode());
            MyTracer.WriteLine("while on");
            MyTracer.DebugOff();
            MyTracer.WriteLine("after off");

            string[] lines = File.ReadAllLines(LogPath);
            // Only the line written between DebugOn and DebugOff may reach the log file.
            Assert.Single(lines);
            // Each logged line has a bracketed prefix, then the message.
            Assert.Matches(@"^\[.+\] while on$", lines[0]);
            Assert.False(MyTracer.IsDebugMode());
        }
    }
}
