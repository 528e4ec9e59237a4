namespace Expression.Blend.SampleData.Pages
{
    /// <summary>
    /// One marketplace page of the web tab: its address, or else the market of its locale.
    /// </summary>
    public class Item
    {
        public string Name { get; set; }
        public string Uri { get; set; }
        public string Locale { get; set; }
    }
}
