// Stand-in for StaticTools, the maker's shared library (not served by any registry): only the
// members FlipController calls, working on the stand-in machine (Stubs.StandInMachine).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using Stubs;

namespace StaticTools
{
    public static class Tools
    {
        private static object _logLock = new object();

        /// <summary>
        /// Appends a time-stamped line with the session id to FlipController.log in the stand-in
        /// machine's folder. Every caller passes false for flag.
        /// </summary>
        public static void ShowLog(string message, string sessionId, bool flag)
        {
            lock (_logLock)
            {
                Directory.CreateDirectory(StandInMachine.Folder);
                File.AppendAllText(Path.Combine(StandInMachine.Folder, "FlipController.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + sessionId + "] " + message + Environment.NewLine);
            }
        }

        public static bool IsFlipOver()
        {
            return StandInMachine.Read("flipsensor") == "1";
        }

        public static void SetLightKeyboardWithEvent(bool on)
        {
            StandInMachine.Write("keyboardlight", on ? "on" : "off");
        }

        public static void SetGSensor(bool on)
        {
            StandInMachine.Write("gsensor", on ? "on" : "off");
        }

        public static void SetTouchPad(bool on)
        {
            StandInMachine.Write("touchpad", on ? "on" : "off");
        }
    }

    public static class ApplicationLoader
    {
        /// <summary>
        /// The stand-in Windows host's console session: 1, as on Windows since Vista.
        /// </summary>
        public static uint WTSGetActiveConsoleSessionId()
        {
            return 1;
        }

        public static void RunProcessByNormal(string path, string arguments, bool flag)
        {
            Process.Start(path, arguments);
        }
    }

    public static class WifiStaticSettings
    {
        public static bool SupportWifiPowerChange()
        {
            return StandInMachine.Read("wifiadapter") != null;
        }

        public static wifiSetting SupportWifiSetting
        {
            get { return new wifiSetting { Name = StandInMachine.Read("wifiadapter") }; }
        }
    }

    /// <summary>
    /// What the Wi-Fi power service needs to know the adapter.
    /// </summary>
    [DataContract]
    public class wifiSetting
    {
        [DataMember]
        public string Name { get; set; }
    }
}
