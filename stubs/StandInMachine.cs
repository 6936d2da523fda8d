// Stand-in for the laptop's hardware: each device's state is a small text file in one folder,
// FLIPCONTROLLER_MACHINE or else ./machine. Inputs: flipsensor (1 is flipped) and wifiadapter (the
// adapter's name); a missing file reads as not flipped, no adapter. Outputs: keyboardlight, gsensor
// and touchpad (on or off) and wifipower (adapter: low or normal).
using System;
using System.IO;

namespace Stubs
{
    public static class StandInMachine
    {
        public static string Folder
        {
            get { return Path.GetFullPath(Environment.GetEnvironmentVariable("FLIPCONTROLLER_MACHINE") ?? "machine"); }
        }

        public static string Read(string device)
        {
            string path = Path.Combine(Folder, device);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        public static void Write(string device, string state)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, device), state);
        }
    }
}
