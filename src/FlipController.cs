/*
 * Runs a hidden form that keeps the keyboard light, G-sensor, touchpad and Wi-Fi power in step
 * with whether the device is flipped over, and starts an external notifier to show or cancel a
 * toast. Each trigger that acts ends in UpdateFlipStatus: startup, a sensor becoming ready, a
 * console connect, a resume handled after a one-second delay timer, a window message carrying
 * wParam 250, and a lid close seen while flipped. The resume path and the sensor-message path
 * share _resumeLock and the _resumeIn1s flag, so sensor messages in the second after a resume are
 * skipped and no toast is raised for them. Resume and lid events are acted on only by the copy in
 * the active console session, or by a session 0 copy when no FlipController process runs there.
 * Start and Stop let a host run the form on its own STA thread, while Program.Main runs it
 * directly.
 */
using System;
using System.Windows.Forms;

using System.Management;
using System.Threading;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Reflection;
using Windows7.Sensors;

namespace FlipControllerWinForm
{
    /// <summary>
    /// SetVisibleCore keeps the window hidden for its whole life, so it serves only as a target for
    /// power broadcasts, sensor messages and Invoke calls; the first instance is tracked in the
    /// static mInstance.
    /// </summary>
    public class FlipController : Form
    {
        /// <summary>
        /// Folder of the process's entry assembly, which is the host's executable when another
        /// project calls Start, so TransformNotifierGMR.exe is looked up next to that executable.
        /// </summary>
        private static string _currentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        private const int GWL_EXSTYLE = (-20);

        #region Flip
        /// <summary>
        /// Compared against wParam in WndProc to recognize a sensor-change message; the message
        /// number itself is not tested.
        /// </summary>
        private const int _GMR_Sensor_Change = 250;
        
        [DllImport("user32.dll", EntryPoint = "#2507")]
        private static extern bool SetAutoRotation(bool bEnable);
        #endregion

        #region Static
        /// <summary>
        /// Assigned on every SetVisibleCore call; the null test there means only the first instance
        /// creates the handle and registers for notifications, and Stop needs it to be non-null.
        /// </summary>
        private static FlipController mInstance;

        // Lock for the resume window (_resumeIn1s), shared by the resume and sensor-change paths
        private static object _resumeLock = new object();
        /// <summary>
        /// WMI subscription to Win32_PowerManagementEvent, started in the constructor and stopped
        /// in endForm; its events arrive on a thread other than the form's.
        /// </summary>
        private ManagementEventWatcher _watcher;
        /// <summary>
        /// True from a resume until the delay timer fires; while set, WndProc drops sensor-change
        /// messages, and the refresh that follows runs with showtoast false.
        /// </summary>
        private bool _resumeIn1s = false;
        /// <summary>
        /// Created in MainWindow_SourceInitialized; until then it is null and resume events do not
        /// arm it. System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// DelayTimer_Elapsed uses Invoke.
        /// </summary>
        private System.Timers.Timer _resumeCheckStatusDelayTimer;

        // Check status lock
        private static object _flipStatusLock = new object();

        /// <summary>
        /// False only until the first UpdateFlipStatus call finishes; it lets a first sensor-driven
        /// update show a toast even when the reading matches the default of false.
        /// </summary>
        private bool GetGMRNotify = false;
        /// <summary>
        /// Flip state stored by the last UpdateFlipStatus, after the lid override; the next call
        /// compares against it to decide on the toast, and OnPowerBroadcast reads it to react to a
        /// lid close.
        /// </summary>
        private bool PreGMRNotify_IsFlipOver = false;
        #endregion

        #region Lid close notify
        /// <summary>
        /// Message the system sends for power events, including the power setting changes
        /// registered for below.
        /// </summary>
        private const int WM_POWERBROADCAST = 0x0218;
        /// <summary>
        /// Tells RegisterPowerSettingNotification that the recipient is a window handle.
        /// </summary>
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        /// <summary>
        /// wParam value for a power setting change; lParam then points to a POWERBROADCAST_SETTING
        /// block.
        /// </summary>
        private const int PBT_POWERSETTINGCHANGE = 0x8013;

        /// <summary>
        /// Managed view of the power setting block; Data is declared as one byte, and only that
        /// first payload byte is used to decide the lid state.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public UInt32 DataLength;
            public Byte Data;
        }
        [DllImport("User32", SetLastError = true, EntryPoint = "RegisterPowerSettingNotification",
            CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient,
            ref Guid PowerSettingGuid, Int32 Flags);

        /// <summary>
        /// Set by OnPowerBroadcast; while true, UpdateFlipStatus treats the device as not flipped
        /// whatever the sensor says.
        /// </summary>
        private bool isLidClosed = false;
        #endregion
        #region WifiPowerServer
        /// <summary>
        /// WCF client for the Wi-Fi power service, created on demand in SetWifiPower and discarded
        /// after a call throws.
        /// </summary>
        private WifiPowerServer.WifiPowerServerClient wifiPowerServer;
        #endregion

        #region Init
        /// <summary>
        /// Application.Run calls this to show the form. The first call creates the handle and sets
        /// everything up, and passing false to the base keeps the window from ever appearing.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (mInstance == null)
            {
                // The handle must exist before RegisterForPowerNotifications hands it to the API
                // and before the sensor and timer paths call Invoke.
                CreateHandle();
                RegisterForPowerNotifications();
                // Reads the initial state and creates the delay timer; a resume event that arrives
                // before this finds the timer null and is not deferred.
                MainWindow_SourceInitialized();
            }
            mInstance = this;

            // Passing false instead of value keeps the form invisible on every call, not just the
            // first.
            base.SetVisibleCore(false);
        }

        // Notifies lid close/open
        Guid GUID_LIDSWITCH_STATE_CHANGE =
            new Guid(0xBA3E0F4D, 0xB817, 0x4094, 0xA2, 0xD1, 0xD5, 0x63, 0x79, 0xE6, 0xA0, 0xF3);

        public FlipController()
        {
            // These hooks are set before the handle exists; an exception is logged and leaves any
            // hook after the failing step unset.
            try
            {
                #region Session and power events

                // The handler refreshes only on ConsoleConnect; other reasons are logged.
                Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);

                // Receives every Win32_PowerManagementEvent; watcher_EventArrived filters by
                // EventType.
                WqlEventQuery query = new WqlEventQuery("Win32_PowerManagementEvent");

                _watcher = new ManagementEventWatcher(query);
                _watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
                _watcher.Start();

                #endregion
            }
            catch (Exception ex)
            {
                StaticTools.Tools.ShowLog("MainWindow get error :" + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }
        #endregion

        #region Session switch
        // RDP console
        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            try
            {
                // Logon, logoff, lock, console disconnect and unlock are only logged and change no
                // device state.
                if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLogon)
                {
                    StaticTools.Tools.ShowLog("SystemEvents_SessionSwitch SessionLogon", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    return;
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLogoff)
                {
                    StaticTools.Tools.ShowLog("SystemEvents_SessionSwitch SessionLogoff", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    return;
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLock)
                {
                    StaticTools.Tools.ShowLog("SystemEvents_SessionSwitch SessionLock", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    return;
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.ConsoleDisconnect)
                {
                    StaticTools.Tools.ShowLog("SystemEvents_SessionSwitch ConsoleDisconnect", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    return;
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionUnlock)
                {
                    StaticTools.Tools.ShowLog("SystemEvents_SessionSwitch SessionUnlock", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    return;
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.ConsoleConnect)
                {
                    StaticTools.Tools.ShowLog("SystemEvents_SessionSwitch ConsoleConnect", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    // A console connect attaches this session to the console, so the state is
                    // re-read; with showtoast false, a change cancels any toast instead of showing
                    // one.
                    bool isFlipOver = UpdateFlipStatus(false);
                    StaticTools.Tools.ShowLog("SystemEvents_SessionSwitch ConsoleConnect isFlipOver:" + isFlipOver, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    return;
                }
            }
            catch (Exception ex)
            {
                StaticTools.Tools.ShowLog("SystemEvents_SessionSwitch get error :" + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            }

        }



        #endregion

        #region Resume
        /// <summary>
        /// Runs on the watcher's thread. A resume does not refresh at once: it arms the one-second
        /// timer and sets _resumeIn1s, so sensor messages right after wake are dropped and
        /// DelayTimer_Elapsed does the refresh.
        /// </summary>
        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // http://msdn.microsoft.com/en-us/library/windows/desktop/aa394124(v=vs.85).aspx
                int eventType = Convert.ToInt32(e.NewEvent.Properties["EventType"].Value);

                // 7 is the resume event type, as the log text below says; other event types are
                // ignored.
                if (eventType == 7)
                {
                    // _resumeLock is shared with the sensor-change path in WndProc. That path
                    // therefore sees _resumeIn1s and the timer restart together.
                    lock (_resumeLock)
                    {
                        StaticTools.Tools.ShowLog("SystemEvents_PowerModeChanged get resume 7", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);

                        // session 0
                        if (System.Diagnostics.Process.GetCurrentProcess().SessionId == 0)
                        {
                            // A session 0 copy acts only when no FlipController process runs in
                            // the active console session; if one does, that copy handles the
                            // resume.
                            if (!HaveActiveSessionProcessHandle())
                            {
                                StaticTools.Tools.ShowLog("SystemEvents_PowerModeChanged session 0 have no active FlipController", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                                if (_resumeCheckStatusDelayTimer != null)
                                {
                                    // Stop then Start restarts the count, so two resumes 0.5 s
                                    // apart give a single refresh one second after the later one.
                                    _resumeCheckStatusDelayTimer.Stop();
                                    _resumeCheckStatusDelayTimer.Start();
                                    _resumeIn1s = true;
                                }
                            }
                        }
                        // not session 0
                        else
                        {
                            StaticTools.Tools.ShowLog("SystemEvents_PowerModeChanged Resume :" + eventType + "  check activeSessionID", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                            // A copy in any other session acts only if its session is the active
                            // console session, so copies in disconnected sessions stay idle.
                            if ((int)StaticTools.ApplicationLoader.WTSGetActiveConsoleSessionId() == System.Diagnostics.Process.GetCurrentProcess().SessionId)
                            {
                                StaticTools.Tools.ShowLog("SystemEvents_PowerModeChanged Resume :" + eventType + "  and get current sessionid", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                                if (_resumeCheckStatusDelayTimer != null)
                                {
                                    _resumeCheckStatusDelayTimer.Stop();
                                    _resumeCheckStatusDelayTimer.Start();
                                    _resumeIn1s = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                StaticTools.Tools.ShowLog("watcher_EventArrived get error :" + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }

        /// <summary>
        /// Returns true if any process named FlipController runs in the active console session.
        /// Example: console on session 1 with a copy there gives true, and a session 0 caller then
        /// stays idle. An exception during the scan is swallowed and gives false.
        /// </summary>
        private bool HaveActiveSessionProcessHandle()
        {
            bool result = false;
            try
            {
                int sessionID = (int)StaticTools.ApplicationLoader.WTSGetActiveConsoleSessionId();
                // GetProcessesByName matches the executable name without its extension, so a host
                // that runs this form through Start under another name is not counted.
                System.Diagnostics.Process[] FlipControllerProcess = System.Diagnostics.Process.GetProcessesByName("FlipController");
                foreach (System.Diagnostics.Process process in FlipControllerProcess)
                {
                    if (process.SessionId == sessionID)
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch { }
            return result;

        }
        #endregion

        #region SourceInitialized
        /// <summary>
        /// Called once, from the first SetVisibleCore, on the form's thread. An exception partway
        /// leaves the later steps undone; for example, a missing timer turns off resume deferral.
        /// </summary>
        private void MainWindow_SourceInitialized()
        {
            try
            {
                StaticTools.Tools.ShowLog("MainWindow_SourceInitialized start", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);

                // Check initial G-sensor
                bool isFlipOver = UpdateFlipStatus(false);
                StaticTools.Tools.ShowLog("MainWindow_SourceInitialized isFlipOver:" + isFlipOver, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                _resumeCheckStatusDelayTimer = new System.Timers.Timer();
                // 1000 ms is the window after a resume during which sensor messages are dropped.
                _resumeCheckStatusDelayTimer.Interval = 1000;
                _resumeCheckStatusDelayTimer.Elapsed += new System.Timers.ElapsedEventHandler(DelayTimer_Elapsed);
                // Left stopped; only the resume path starts it.
                _resumeCheckStatusDelayTimer.Stop();
                SensorManager.SensorEnter += new SensorEnterEventHandler(SensorEnterHandler);

                StaticTools.Tools.ShowLog("MainWindow_SourceInitialized end", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);

            }
            catch (Exception ex)
            {
                StaticTools.Tools.ShowLog("MainWindow_SourceInitialized get error :" + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }

        /// <summary>
        /// Invoke runs the body on the form's thread and blocks the caller until it finishes, so
        /// refreshes from this path are serialized with WndProc.
        /// </summary>
        private void SensorEnterHandler(Sensor sensor, SensorState state)
        {
            Action action = () =>
            {

                StaticTools.Tools.ShowLog("SensorEnterHandler start", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                StaticTools.Tools.ShowLog("SensorEnterHandler sensor  :" + sensor.FriendlyName + "  state: " + state, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);

                // Only a sensor reaching Ready leads to a refresh; other states are just logged.
                if (state == SensorState.Ready)
                {
                    bool isFlipOver = UpdateFlipStatus(false);
                    StaticTools.Tools.ShowLog("MainWindow_SourceInitialized isFlipOver:" + isFlipOver, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                }

                StaticTools.Tools.ShowLog("SensorEnterHandler end", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            };

            this.Invoke(action);
        }

        private void DelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                StaticTools.Tools.ShowLog("DelayTimer_Elapsed start", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                // AutoReset defaults to true, so without this Stop the refresh would repeat every
                // second.
                _resumeCheckStatusDelayTimer.Stop();
                // Clearing the flag ends the window; sensor messages reach UpdateFlipStatus again
                // from here on.
                _resumeIn1s = false;
                Action action = () =>
            {

                bool isFlipOver = UpdateFlipStatus(false);
                StaticTools.Tools.ShowLog("DelayTimer_Elapsed isFlipOver:" + isFlipOver, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            };

                // The refresh runs on the form thread, where WndProc also calls UpdateFlipStatus.
                // If the form has already been closed, Invoke throws and the catch logs it.
                this.Invoke(action);
            }
            catch (Exception ex)
            {
                StaticTools.Tools.ShowLog(MethodBase.GetCurrentMethod().Name + " get error : " + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }

        /// <summary>
        /// Reads whether the screen is flipped, applies it to the devices and Wi-Fi power, and
        /// shows or cancels the toast when the state changes.
        /// </summary>
        private bool UpdateFlipStatus(bool showtoast)
        {
            // The lock serializes callers from the form thread and the session-switch handler, so
            // the reading, the device settings and the toast bookkeeping act as one step.
            lock (_flipStatusLock)
            {
                bool isFlipOver = StaticTools.Tools.IsFlipOver();
                StaticTools.Tools.ShowLog("UpdateFlipStatus isFlipOver:" + isFlipOver + ", PreGMRNotify_IsFlipOver:" + PreGMRNotify_IsFlipOver + ", isLidClosed:" + isLidClosed, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                // A closed lid overrides the sensor: the device counts as not flipped.
                if (isLidClosed)
                {
                    isFlipOver = false;
                }
                // Keyboard light, G-sensor and touchpad are enabled when not flipped and disabled
                // when flipped; Wi-Fi is set to low power when flipped.
                StaticTools.Tools.SetLightKeyboardWithEvent(!isFlipOver);
                StaticTools.Tools.SetGSensor(!isFlipOver);
                StaticTools.Tools.SetTouchPad(!isFlipOver);
                SetWifiPower(isFlipOver);
                // With showtoast, a toast is shown on the first update or when the state differs
                // from the last one. ShowToast gets !isFlipOver, so a change from false to true
                // launches the notifier with tablet, and a change back launches it with notebook.
                if (showtoast)
                {
                    //  Currently, sensor notify gmr to show toast(isFlip is opposite to g-sensor)
                    if (!GetGMRNotify || isFlipOver != PreGMRNotify_IsFlipOver)
                    {
                        ShowToast(!isFlipOver);
                    }
                }
                else
                {
                    // Cancel toast
                    if (isFlipOver != PreGMRNotify_IsFlipOver)
                    {
                        // Without showtoast, a changed state cancels any toast and an unchanged
                        // one does nothing. Example: the previous state is true and the lid is now
                        // closed, so the state is false and CancelToast runs.
                        CancelToast();
                    }
                }

                // Stored after the devices are set, so the next call compares against this call's
                // result, including the lid override.
                GetGMRNotify = true;
                PreGMRNotify_IsFlipOver = isFlipOver;

                StaticTools.Tools.ShowLog("UpdateFlipStatus end", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);

                return isFlipOver;
            }
        }
        #endregion

        #region Lid close notify

        /// <summary>
        /// With DEVICE_NOTIFY_WINDOW_HANDLE, lid broadcasts arrive as WM_POWERBROADCAST on this
        /// window.
        /// </summary>
        private void RegisterForPowerNotifications()
        {
            // Uses Handle, so it must run after CreateHandle.
            RegisterPowerSettingNotification(Handle, ref GUID_LIDSWITCH_STATE_CHANGE, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        /// <summary>
        /// Power broadcasts go to OnPowerBroadcast. Every other message is matched by its wParam
        /// alone against _GMR_Sensor_Change, and base.WndProc runs for each message, including
        /// after a logged exception.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_POWERBROADCAST)
                {
                    OnPowerBroadcast(m.WParam, m.LParam);
                }
                else
                {
                    switch (m.WParam.ToInt32())
                    {
                        case _GMR_Sensor_Change:
                            // Waits while the resume path holds the lock, so the check sees the
                            // flag and the timer restart together.
                            lock (_resumeLock)
                            {
                                StaticTools.Tools.ShowLog("_GMR_Sensor_Change start,_resumeIn1s:" + _resumeIn1s, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                                // Within one second of a resume the message is dropped; the
                                // timer's refresh covers it, without a toast.
                                if (!_resumeIn1s)
                                {
                                    bool isFlipOver = UpdateFlipStatus(true);
                                    StaticTools.Tools.ShowLog("WndProc isFlipOver:" + isFlipOver, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                                }
                                StaticTools.Tools.ShowLog("_GMR_Sensor_Change end", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                StaticTools.Tools.ShowLog("WndProc get error : " + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            }
            base.WndProc(ref m);
        }

        private void OnPowerBroadcast(IntPtr wParam, IntPtr lParam)
        {
            // Only power setting changes for the lid GUID are handled; other power broadcasts fall
            // through to base.WndProc.
            if (wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
            {
                POWERBROADCAST_SETTING ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));

                if (ps.PowerSetting == GUID_LIDSWITCH_STATE_CHANGE)
                {
                    // Payload byte 0 means closed; any other value means open.
                    isLidClosed = (ps.Data == 0);
                    StaticTools.Tools.ShowLog("isLidClosed : " + isLidClosed, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    // Acts only when the last state was flipped and the lid is now closed.
                    // UpdateFlipStatus then reports not flipped because of the lid, re-enables the
                    // devices, clears Wi-Fi low power and cancels the toast.
                    if (PreGMRNotify_IsFlipOver && isLidClosed)
                    {
                        bool sessionAppear = false;
                        // Same ownership test as the resume path: session 0 acts only if the
                        // console session has no copy, and any other session acts only if it is
                        // the console session.
                        if (System.Diagnostics.Process.GetCurrentProcess().SessionId == 0)
                        {
                            if (!HaveActiveSessionProcessHandle())
                            {
                                sessionAppear = true;
                            }
                        }
                        else if ((int)StaticTools.ApplicationLoader.WTSGetActiveConsoleSessionId() == System.Diagnostics.Process.GetCurrentProcess().SessionId)
                        {
                            sessionAppear = true;
                        }

                        if (sessionAppear)
                        {
                            StaticTools.Tools.ShowLog("Get active session, PreGMRNotify_IsFlipOver=true, isLidClosed=true, start to UpdateFlipStatus", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                            bool isFlipOver = UpdateFlipStatus(false);
                            StaticTools.Tools.ShowLog("UpdateFlipStatus isFlipOver:" + isFlipOver, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                        }
                    }
                }
            }
        }
        #endregion

        #region Wifi
        /// <summary>
        /// Does nothing unless SupportWifiPowerChange returns true. The client is created once and
        /// then reused until a call fails; the next call then creates a new one.
        /// </summary>
        public void SetWifiPower(bool setLow)
        {
            // SupportWifiPowerChange gates the whole method, logging included.
            if (StaticTools.WifiStaticSettings.SupportWifiPowerChange())
            {
                StaticTools.Tools.ShowLog("SetWifiPower start", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                StaticTools.Tools.ShowLog("SetWifiPower setLow : " + setLow, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                if (wifiPowerServer == null)
                {
                    // Up to ten attempts with 500 ms after each failure, so repeated failures
                    // block the caller of UpdateFlipStatus for about five seconds.
                    int count = 0;
                    while (wifiPowerServer == null && count < 10)
                    {
                        try
                        {
                            StaticTools.Tools.ShowLog("SetWifiPower new WifiPowerServerClient count:" + count, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);

                            // The parameterless ClientBase constructor loads the single configured
                            // endpoint for the contract, so a missing or ambiguous endpoint makes
                            // it throw.
                            wifiPowerServer = new WifiPowerServer.WifiPowerServerClient();
                            if (wifiPowerServer == null)
                            {
                                Thread.Sleep(500);
                                count = count + 1;
                            }
                        }
                        catch
                        {
                            Thread.Sleep(500);
                            count = count + 1;
                        }
                    }
                }
                
                try
                {
                    // Initial must return true before SetPower is called; a false result skips
                    // SetPower but keeps the client for the next call.
                    if (wifiPowerServer == null)
                    {
                        StaticTools.Tools.ShowLog("wifiPowerServer == null", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    }
                    else if (!wifiPowerServer.Initial())
                    {
                        StaticTools.Tools.ShowLog("wifiPowerServer.Initial() is false", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    }
                    else
                    {
                        wifiPowerServer.SetPower(setLow, StaticTools.WifiStaticSettings.SupportWifiSetting);
                    }
                }
                catch (Exception ex)
                {
                    // The service dropped or restarted: the client can be faulted, so it is dropped.
                    StaticTools.Tools.ShowLog("SetWifiPower get error :" + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    // Abort is used because Close on a faulted channel throws; the null makes the
                    // next call build a new client.
                    wifiPowerServer.Abort();
                    wifiPowerServer = null;
                }
                StaticTools.Tools.ShowLog("SetWifiPower end", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }
        #endregion


        #region External Methods
        // Entry for other projects
        public static void Start()
        {
            // Runs the form's message loop on its own thread so the host's calling thread is not
            // tied up.
            Thread thread = new Thread(new ThreadStart(runForm));
            // WinForms windows need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the host process alive once its foreground threads
            // end.
            thread.IsBackground = true;
            thread.Start();
        }

        // Entry for other projects
        public static void Stop()
        {
            // mInstance is set only after the new thread has run SetVisibleCore, so a Stop called
            // right after Start can find it null and throw.
            if (mInstance == null)
            {
                throw new InvalidOperationException("Notifier not started");
            }
            // Invoke runs endForm on the thread that owns the window and its message loop, and
            // waits for it.
            mInstance.Invoke(new MethodInvoker(mInstance.endForm));
        }

        private static void runForm()
        {
            Application.Run(new FlipController());
        }

        private void endForm()
        {
            // Releases the hooks and the timer, so that the closed form no longer reacts.
            Microsoft.Win32.SystemEvents.SessionSwitch -= new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            // Removing through a new delegate works because delegates to the same method and
            // target compare equal.
            SensorManager.SensorEnter -= new SensorEnterEventHandler(SensorEnterHandler);
            if (_watcher != null)
            {
                _watcher.Stop();
                _watcher.Dispose();
            }
            if (_resumeCheckStatusDelayTimer != null)
            {
                _resumeCheckStatusDelayTimer.Dispose();
            }
            Close();
            // Ends this thread's message loop only; the host's own forms keep running.
            Application.ExitThread();
        }
        #endregion

        private void ShowToast(bool setlaptop)
        {
            StaticTools.Tools.ShowLog("ShowToast setlaptop:" + setlaptop, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            // Session 0 copies launch no notifier; only a copy in a user session shows the toast.
            if (System.Diagnostics.Process.GetCurrentProcess().SessionId != 0)
            {
                try
                {
                    // If this throws, the catch logs the error and no notifier is launched.
                    TransformLib.LibToastLauncher.SessionFinder.GetLocalInteractiveSession();
                    if (setlaptop)
                    {
                        // notebook is passed when setlaptop is true, that is when the device is
                        // not flipped; otherwise tablet.
                        StaticTools.ApplicationLoader.RunProcessByNormal(_currentDirectory + "\\TransformNotifierGMR.exe", "notebook", false);
                    }
                    else
                    {
                        StaticTools.ApplicationLoader.RunProcessByNormal(_currentDirectory + "\\TransformNotifierGMR.exe", "tablet", false);
                    }
                }
                catch (Exception ex)
                {
                    StaticTools.Tools.ShowLog("ShowToast get error:" + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                }
            }
        }

        private void CancelToast()
        {
            StaticTools.Tools.ShowLog("CancelToast", System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
            // As in ShowToast, nothing is launched from session 0; the notifier is started with
            // the argument no.
            if (System.Diagnostics.Process.GetCurrentProcess().SessionId != 0)
            {
                try
                {
                    StaticTools.ApplicationLoader.RunProcessByNormal(_currentDirectory + "\\TransformNotifierGMR.exe", "no", false);
                }
                catch (Exception ex)
                {
                    StaticTools.Tools.ShowLog("ShowToast get error:" + ex.Message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                }
            }
        }
    }
}
