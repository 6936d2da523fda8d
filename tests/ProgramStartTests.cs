using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class ProgramStartTests
    {
        [Fact]
        public void TheInitialCheckFollowsTheFlipSensor()
        {
            StartProgram(true, "off,off,off");
            StartProgram(false, "on,on,on");
        }

        private static void StartProgram(bool flipped, string devices)
        {
            string folder = Path.Combine(Path.GetTempPath(), "FlipControllerStart-" + Guid.NewGuid());
            string saved = Environment.GetEnvironmentVariable("FLIPCONTROLLER_MACHINE");
            Environment.SetEnvironmentVariable("FLIPCONTROLLER_MACHINE", folder);
            try
            {
                Machine.Flip(flipped);
                ProcessStartInfo start = new ProcessStartInfo("mono", "FlipController.exe");
                start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                start.UseShellExecute = false;
                using (Process program = Process.Start(start))
                {
                    Machine.WaitFor(devices);
                    program.Kill();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("FLIPCONTROLLER_MACHINE", saved);
            }
        }
    }
}
