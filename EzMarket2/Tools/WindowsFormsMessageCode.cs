namespace EzMarket.Tools
{
    public static class WindowsFormsMessageCode
    {
        /// <summary>
        /// The message a second start sends to hand over its argument; a link's guid goes with
        /// WM_COPYDATA + 16.
        /// </summary>
        public const int WM_COPYDATA = 74;
    }
}
