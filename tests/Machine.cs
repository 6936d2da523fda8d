using System;
using System.Threading;
using Stubs;
using Xunit;

[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]

namespace Tests
{
    static class Program
    {
        // Mono aborts the background threads when Main returns, and its timer thread can fail on
        // that abort and end the run with an error; Environment.Exit ends it without the abort.
        static void Main(string[] args)
        {
            Environment.Exit(Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult());
        }
    }

    static class Machine
    {
        public static void Flip(bool flipped)
        {
            StandInMachine.Write("flipsensor", flipped ? "1" : "0");
        }

        /// <summary>
        /// Keyboard light, G-sensor and touchpad, as "on,on,on".
        /// </summary>
        public static string Devices()
        {
            return StandInMachine.Read("keyboardlight") + "," + StandInMachine.Read("gsensor") + "," + StandInMachine.Read("touchpad");
        }

        public static void WaitFor(string devices)
        {
            for (int i = 0; i < 200 && Devices() != devices; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(devices, Devices());
        }
    }
}
