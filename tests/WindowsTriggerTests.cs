/*
 * Drives a FlipController hosted in this test process through the triggers Windows would send, by
 * calling its private handlers on the form's thread through reflection. The outcome is read back
 * through Machine and StandInMachine. Most tests first set the flip and send a sensor change so
 * the controller's recorded state is known before the trigger under test. The static constructor
 * sets the machine folder before any test touches it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using FlipControllerWinForm;
using Microsoft.Win32;
using Stubs;
using Windows7.Sensors;
using Xunit;
using Xunit.v3;

namespace Tests
{
    /// <summary>
    /// One FlipController, hosted with Start() by the first test and ended with Stop() by the last,
    /// in declaration order; each test plays Windows' part on the form's thread.
    /// </summary>
    [TestMethodOrderer(typeof(UnorderedTestMethodOrderer))]
    public class WindowsTriggerTests
    {
        /// <summary>
        /// Instance and Static are both set so one constant finds the static mInstance field as
        /// well as the instance handlers and fields.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static WindowsTriggerTests()
        {
            // A new folder per run keeps files left by earlier runs from feeding the controller's
            // state.
            string folder = Path.Combine(Path.GetTempPath(), "FlipControllerTests-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("FLIPCONTROLLER_MACHINE", folder);
            // Mono's WCF client hands its completions to the calling thread's synchronization
            // context, which a call from the form's thread blocks until it times out; Windows' does not.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        private static FlipController Instance
        {
            // Read afresh on every use, so it is null until the controller has set it.
            get { return (FlipController)typeof(FlipController).GetField("mInstance", Private).GetValue(null); }
        }

        private static void OnFormThread(string method, params object[] args)
        {
            // Control.Invoke blocks until the handler has run on the form's thread, so the
            // assertions that follow see its effects; args must match the handler's parameters.
            Instance.Invoke(new Action(() => typeof(FlipController).GetMethod(method, Private).Invoke(Instance, args)));
        }

        private static void SensorChange()
        {
            // Message 0x0400 with wParam 250 is what these tests send to stand for a sensor
            // change.
            OnFormThread("WndProc", Message.Create(Instance.Handle, 0x0400, (IntPtr)250, IntPtr.Zero));
        }

        private static void Lid(bool open)
        {
            // 24 bytes: the 16-byte GUID, the int 4 at offset 16, then the open flag (1 or 0) at
            // offset 20.
            IntPtr setting = Marshal.AllocHGlobal(24);
            Marshal.Copy(new Guid("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3").ToByteArray(), 0, setting, 16);
            Marshal.WriteInt32(setting, 16, 4);
            Marshal.WriteInt32(setting, 20, open ? 1 : 0);
            try
            {
                // Invoke returns only after WndProc has run, so the buffer is freed after the
                // handler has read it.
                OnFormThread("WndProc", Message.Create(Instance.Handle, 0x0218, (IntPtr)0x8013, setting));
            }
            finally
            {
                Marshal.FreeHGlobal(setting);
            }
        }

        [Fact]
        public void HostedStartAppliesTheState()
        {
            // Stop before Start throws this message, showing no controller is running yet.
            Assert.Equal("Notifier not started", Assert.Throws<InvalidOperationException>(() => FlipController.Stop()).Message);
            Machine.Flip(true);
            FlipController.Start();
            // mInstance is set once the initial check is done.
            for (int i = 0; i < 200 && Instance == null; i++)
            {
                // Polls at most 200 times at 100 ms, about 20 seconds, for the initial check.
                Thread.Sleep(100);
            }
            Assert.NotNull(Instance);
            Assert.False(Instance.Visible);
            Assert.Equal("off,off,off", Machine.Devices());
        }

        [Fact]
        public void SensorChangeMessageRechecks()
        {
            // Each sensor change re-reads the flip: not flipped turns the three devices on,
            // flipped turns them off.
            Machine.Flip(false);
            SensorChange();
            Assert.Equal("on,on,on", Machine.Devices());
            Machine.Flip(true);
            SensorChange();
            Assert.Equal("off,off,off", Machine.Devices());
        }

        [Fact]
        public void ClosedLidCountsAsLaptopMode()
        {
            Machine.Flip(true);
            SensorChange();
            // Closing the lid while flipped turns the devices on, and the later sensor change
            // keeps them on.
            Lid(false);
            Assert.Equal("on,on,on", Machine.Devices());
            SensorChange();
            Assert.Equal("on,on,on", Machine.Devices());

            // Not flipped any more: closing the lid runs no check.
            Lid(true);
            // A marker value that only a check would overwrite.
            StandInMachine.Write("keyboardlight", "untouched");
            Lid(false);
            Assert.Equal("untouched", StandInMachine.Read("keyboardlight"));
            // The lid is left open for the tests that follow.
            Lid(true);
        }

        [Fact]
        public void ResumeDropsSensorChangesForOneSecondThenRechecks()
        {
            Machine.Flip(false);
            SensorChange();
            // Restarting the delay timer and setting _resumeIn1s stands in for a resume: the
            // sensor change inside that window is dropped, so the devices stay on until WaitFor
            // sees the delayed recheck turn them off.
            System.Timers.Timer delay = (System.Timers.Timer)typeof(FlipController).GetField("_resumeCheckStatusDelayTimer", Private).GetValue(Instance);
            delay.Stop();
            delay.Start();
            typeof(FlipController).GetField("_resumeIn1s", Private).SetValue(Instance, true);
            Machine.Flip(true);
            SensorChange();
            Assert.Equal("on,on,on", Machine.Devices());
            Machine.WaitFor("off,off,off");
        }

        [Fact]
        public void ConsoleConnectRechecksAndLockDoesNot()
        {
            Machine.Flip(false);
            SensorChange();
            Machine.Flip(true);
            // A session lock leaves the devices as they were; a console connect rechecks.
            OnFormThread("SystemEvents_SessionSwitch", null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock));
            Assert.Equal("on,on,on", Machine.Devices());
            OnFormThread("SystemEvents_SessionSwitch", null, new SessionSwitchEventArgs(SessionSwitchReason.ConsoleConnect));
            Assert.Equal("off,off,off", Machine.Devices());
        }

        [Fact]
        public void ReadySensorArrivalRechecksAndOtherStatesDoNot()
        {
            // The stub's private static SensorEnter delegate is read so the event can be raised
            // directly; only the Ready state triggers a recheck.
            SensorEnterEventHandler sensorEnter = (SensorEnterEventHandler)typeof(SensorManager).GetField("SensorEnter", Private).GetValue(null);
            Sensor sensor = new Sensor { FriendlyName = "G-sensor" };
            Machine.Flip(false);
            SensorChange();
            Machine.Flip(true);
            sensorEnter(sensor, SensorState.Initializing);
            Assert.Equal("on,on,on", Machine.Devices());
            sensorEnter(sensor, SensorState.Ready);
            Assert.Equal("off,off,off", Machine.Devices());
        }

        private static Process StartWifiPowerServer()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "WifiPowerServer.exe");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            Process service = Process.Start(start);
            // Blocks until the server prints its first line, so later calls find it listening.
            service.StandardOutput.ReadLine();
            return service;
        }

        [Fact]
        public void WifiPowerFollowsTheFlipThroughTheService()
        {
            using (Process service = StartWifiPowerServer())
            {
                try
                {
                    // The flip check writes "<adapter>: low" when flipped and "<adapter>: normal"
                    // otherwise through the service.
                    StandInMachine.Write("wifiadapter", "wlan0");
                    Machine.Flip(true);
                    SensorChange();
                    Assert.Equal("wlan0: low", StandInMachine.Read("wifipower"));
                    Machine.Flip(false);
                    SensorChange();
                    Assert.Equal("wlan0: normal", StandInMachine.Read("wifipower"));
                }
                finally
                {
                    service.Kill();
                    // Waiting for exit makes sure the next section runs with no service at all.
                    service.WaitForExit();
                }
            }

            // The service drops while flipped: the check still records the state, so the lid
            // rule sees it; the restarted service is called again.
            Machine.Flip(true);
            SensorChange();
            Lid(false);
            Assert.Equal("on,on,on", Machine.Devices());
            // The lid is reopened before the service comes back.
            Lid(true);
            using (Process service = StartWifiPowerServer())
            {
                try
                {
                    Machine.Flip(true);
                    SensorChange();
                    Assert.Equal("wlan0: low", StandInMachine.Read("wifipower"));

                    // With the adapter file gone, the recheck leaves no wifipower file behind.
                    File.Delete(Path.Combine(StandInMachine.Folder, "wifiadapter"));
                    File.Delete(Path.Combine(StandInMachine.Folder, "wifipower"));
                    Machine.Flip(true);
                    SensorChange();
                    Assert.Null(StandInMachine.Read("wifipower"));
                }
                finally
                {
                    service.Kill();
                }
            }
        }

        [Fact]
        public void HostedStopClosesTheFormAndLeavesTheHostsForms()
        {
            // A separate STA thread runs its own message loop, as an application hosting the
            // controller would.
            Form hostForm = new Form();
            Thread host = new Thread(() => Application.Run(hostForm));
            host.SetApartmentState(ApartmentState.STA);
            host.Start();
            for (int i = 0; i < 200 && !hostForm.IsHandleCreated; i++)
            {
                Thread.Sleep(100);
            }
            FlipController form = Instance;
            // Stop disposes the controller's form, but Join(1000) failing shows the host's loop is
            // still running.
            FlipController.Stop();
            Assert.True(form.IsDisposed);
            Assert.False(host.Join(1000));
            hostForm.Invoke(new MethodInvoker(hostForm.Close));
            // Closing the host form through its own thread ends that loop.
            Assert.True(host.Join(10000));
        }
    }
}
