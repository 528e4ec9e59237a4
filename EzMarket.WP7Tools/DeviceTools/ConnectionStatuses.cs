namespace EzMarket.WP7Tools.DeviceTools
{
    /// <summary>
    /// The state of the link to the phone. Only the static instances exist, so states are
    /// compared with ==.
    /// </summary>
    public class ConnectionStatuses
    {
        public static readonly ConnectionStatuses Disconnected = new ConnectionStatuses("未连接");
        public static readonly ConnectionStatuses Connecting = new ConnectionStatuses("正在连接") { IsConnecting = true };
        /// <summary>
        /// Connecting while the Zune software is not running, through the Windows Phone Connect tool.
        /// </summary>
        public static readonly ConnectionStatuses ConnectingViaWPC = new ConnectionStatuses("正在通过WPConnect连接") { IsConnecting = true };
        public static readonly ConnectionStatuses Connected = new ConnectionStatuses("已连接") { IsConnected = true };
        public static readonly ConnectionStatuses ConnectFailed = new ConnectionStatuses("连接失败") { IsError = true };

        private readonly string _text;

        public bool IsError { get; private set; }
        public bool IsConnected { get; private set; }
        public bool IsConnecting { get; private set; }

        private ConnectionStatuses(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
