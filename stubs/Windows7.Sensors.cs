// Stand-in for Windows7.Sensors, the Windows 7 sensor interop library (not served by NuGet): only
// the members FlipController uses. The sensor platform is Windows' own, so nothing here raises
// SensorEnter; whoever plays Windows' part raises it.
namespace Windows7.Sensors
{
    public delegate void SensorEnterEventHandler(Sensor sensor, SensorState state);

    public enum SensorState
    {
        Ready = 0,
        NotAvailable = 1,
        NoData = 2,
        Initializing = 3,
        AccessDenied = 4,
        Error = 5
    }

    public class Sensor
    {
        public string FriendlyName { get; set; }
    }

    public static class SensorManager
    {
        public static event SensorEnterEventHandler SensorEnter;
    }
}
