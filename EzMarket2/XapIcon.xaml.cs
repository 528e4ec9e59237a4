/*
 * Code-behind whose constructor only builds the control from its XAML markup.
 */
namespace EzMarket
{
    public partial class XapIcon
    {
        public XapIcon()
        {
            InitializeComponent();
        }
    }
}
