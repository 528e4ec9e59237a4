using System.Windows.Controls;

namespace EzMarket
{
    public partial class ZuneSearchPage : UserControl
    {
        public ZuneSearchPage()
        {
            InitializeComponent();
        }
    }
}
