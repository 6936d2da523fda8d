/*
 * Declares the WCF contract for the Wi-Fi power service, with Initial and SetPower each in a
 * blocking and a Task form, and a ClientBase-derived client that forwards every call to its
 * channel. FlipController builds the client with the parameterless constructor, calls Initial, and
 * calls SetPower only when Initial returns true. Both operations are request-reply, so each
 * blocking call waits for the service's answer.
 */
namespace FlipControllerWinForm.WifiPowerServer {
    
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="WifiPowerServer.IWifiPowerServer")]
    public interface IWifiPowerServer {
        
        /// <summary>
        /// The blocking and Task forms share the same Action and ReplyAction, so WCF maps both to a
        /// single service operation.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWifiPowerServer/Initial", ReplyAction="http://tempuri.org/IWifiPowerServer/InitialResponse")]
        bool Initial();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWifiPowerServer/Initial", ReplyAction="http://tempuri.org/IWifiPowerServer/InitialResponse")]
        System.Threading.Tasks.Task<bool> InitialAsync();
        
        /// <summary>
        /// setLow true asks for low power; FlipController passes true when the device counts as
        /// flipped.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWifiPowerServer/SetPower", ReplyAction="http://tempuri.org/IWifiPowerServer/SetPowerResponse")]
        bool SetPower(bool setLow, StaticTools.wifiSetting Product);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWifiPowerServer/SetPower", ReplyAction="http://tempuri.org/IWifiPowerServer/SetPowerResponse")]
        System.Threading.Tasks.Task<bool> SetPowerAsync(bool setLow, StaticTools.wifiSetting Product);
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IWifiPowerServerChannel : IWifiPowerServer, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WifiPowerServerClient : System.ServiceModel.ClientBase<IWifiPowerServer>, IWifiPowerServer {
        
        /// <remarks/>
        public WifiPowerServerClient() {
        }
        
        /// <remarks/>
        public WifiPowerServerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public WifiPowerServerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public WifiPowerServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public WifiPowerServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public bool Initial() {
            // Each call goes over the channel. Once the channel is faulted, calls throw here, and
            // FlipController drops this client and creates a new one on its next call.
            return base.Channel.Initial();
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<bool> InitialAsync() {
            // Returns the channel's task as is; this client adds no handling of its own.
            return base.Channel.InitialAsync();
        }
        
        /// <remarks/>
        public bool SetPower(bool setLow, StaticTools.wifiSetting Product) {
            // FlipController does not read the returned bool; only an exception thrown here makes
            // it abort and drop this client.
            return base.Channel.SetPower(setLow, Product);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<bool> SetPowerAsync(bool setLow, StaticTools.wifiSetting Product) {
            return base.Channel.SetPowerAsync(setLow, Product);
        }
    }
}
