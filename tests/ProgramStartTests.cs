/*
 * Runs FlipController.exe under mono as a separate process, with FLIPCONTROLLER_MACHINE pointed at
 * a freshly named temp folder and the machine flipped, and passes once the devices read
 * off,off,off.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class ProgramStartTests
    {
        [Fact]
        public void TheInitialCheckSwitchesTheDevicesOffWhenFlipped()
        {
            string saved = Environment.GetEnvironmentVariable("FLIPCONTROLLER_MACHINE");
            Environment.SetEnvironmentVariable("FLIPCONTROLLER_MACHINE", Path.Combine(Path.GetTempPath(), "FlipControllerStart-" + Guid.NewGuid()));
            try
            {
                Machine.Flip(true);
                ProcessStartInfo start = new ProcessStartInfo("mono", "FlipController.exe");
                start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                start.UseShellExecute = false;
                using (Process program = Process.Start(start))
                {
                    Machine.WaitFor("off,off,off");
                    // The child is killed as soon as that state is reached so it does not outlive
                    // the test; the finally block then puts the earlier variable value back.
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
