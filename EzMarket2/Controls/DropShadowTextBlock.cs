using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace EzMarket.Controls
{
    /// <summary>
    /// A TextBlock with a soft shadow under its text.
    /// </summary>
    public class DropShadowTextBlock : TextBlock
    {
        public DropShadowTextBlock()
        {
            Effect = new DropShadowEffect { ShadowDepth = 1, BlurRadius = 3, Opacity = 0.5 };
        }
    }
}
