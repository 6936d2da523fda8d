// Stand-in for the WifiPowerServer service, which sets the Wi-Fi adapter's power on the laptop:
// a console program hosting the contract that FlipController's client calls, working on the
// stand-in machine (Stubs.StandInMachine). Its endpoint is in its App.config.
using System;
using System.ServiceModel;
using System.Threading;
using StaticTools;
using Stubs;

namespace WifiPowerServer
{
    [ServiceContract]
    public interface IWifiPowerServer
    {
        [OperationContract]
        bool Initial();

        [OperationContract]
        bool SetPower(bool setLow, wifiSetting Product);
    }

    public class WifiPowerService : IWifiPowerServer
    {
        /// <summary>
        /// True when the stand-in machine has a Wi-Fi adapter.
        /// </summary>
        public bool Initial()
        {
            return WifiStaticSettings.SupportWifiPowerChange();
        }

        public bool SetPower(bool setLow, wifiSetting Product)
        {
            StandInMachine.Write("wifipower", Product.Name + ": " + (setLow ? "low" : "normal"));
            return true;
        }
    }

    static class Program
    {
        static void Main()
        {
            using (ServiceHost host = new ServiceHost(typeof(WifiPowerService)))
            {
                host.Open();
                Console.WriteLine("WifiPowerServer listening at " + host.Description.Endpoints[0].Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
