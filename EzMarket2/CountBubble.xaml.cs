/*
 * Code-behind for a WPF user control whose content is defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace EzMarket
{
    public partial class CountBubble : UserControl
    {
        public CountBubble()
        {
            // Builds the element tree from XAML; named elements are unset before this.
            InitializeComponent();
        }
    }
}
