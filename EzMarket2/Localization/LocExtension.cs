using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace EzMarket
{
    /// <summary>
    /// {local:Loc Key=...} gives the UI text of that key.
    /// </summary>
    public class LocExtension : MarkupExtension
    {
        private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>
        {
            { "TB_SearchInfo", "输入关键字或Guid进行搜索" },
            { "BTN_Search", "搜索" },
            { "BTN_Download", "下载" },
            { "BTN_DownloadAndDeploy", "下载并部署" },
            { "BTN_CopyDownloadUri", "复制下载地址" },
        };

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string text;
            return Key != null && Strings.TryGetValue(Key, out text) ? text : Key;
        }
    }
}
