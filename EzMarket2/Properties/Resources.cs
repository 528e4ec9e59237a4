using System.Drawing;

namespace EzMarket.Properties
{
    /// <summary>
    /// The program's embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The tray icon.
        /// </summary>
        internal static Icon Icon2
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("EzMarket.Properties.Icon2.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
