/*
 * Close button that looks up its hosting window on Loaded and closes that window when the inner
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace EzMarket
{
    public partial class ZuneCloseButton : UserControl
    {
        private Window _parent;
        /// <summary>
        /// Adds this control as an owner of the standard ButtonBase Click routed event, so a Click
        /// handler attached to ZuneCloseButton receives clicks that bubble up from the inner
        /// button.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = ButtonBase.ClickEvent.AddOwner(typeof(ZuneCloseButton));
        public ZuneCloseButton()
        {
            InitializeComponent();
            this.Loaded += ZuneCloseButton_Loaded;
        }

        private void ZuneCloseButton_Loaded(object sender, RoutedEventArgs e)
        {
            _parent = GetTopParent();
        }

        private Window GetTopParent()
        {
            return Window.GetWindow(this);
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _parent.Close();
        }
    }
}
