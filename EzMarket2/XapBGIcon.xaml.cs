namespace EzMarket
{
    public partial class XapBGIcon
    {
        public XapBGIcon()
        {
            InitializeComponent();
        }
    }
}
