/*
 * Checks three static helpers of XapTools: recognising a Guid string, taking the Guid out of an
 * app-page address of a given locale, and mapping a list column's header to the property path it
 * sorts by.
 */
using EzMarket.Tools;
using Xunit;

namespace EzMarket.Tests
{
    public class AppToolsTests
    {
        /// <summary>
        /// The constant named Guid is a string, so Guid.ToUpperInvariant below is a string call and
        /// not one on System.Guid.
        /// </summary>
        private const string Guid = "0b4d1e8c-6a57-4c52-9a2f-1d5f2a7c3e11";

        [Fact]
        public void IsStringGuid_TakesOnlyAGuid()
        {
            Assert.True(XapTools.IsStringGuid(Guid));
            // Braces, upper case and surrounding spaces are all accepted; a truncated Guid and
            // null both give false, and null does not throw.
            Assert.True(XapTools.IsStringGuid(" {" + Guid.ToUpperInvariant() + "} "));
            Assert.False(XapTools.IsStringGuid("0b4d1e8c-6a57"));
            Assert.False(XapTools.IsStringGuid(null));
        }

        [Fact]
        public void GetGuidFromZuneUrl_TakesTheGuidOfAnAppPageOfTheLocale()
        {
            Assert.Equal(Guid, XapTools.GetGuidFromZuneUrl("www.windowsphone.com/zh-CN/apps/" + Guid, "zh-CN"));
            // Host, locale and the apps segment are matched regardless of case, but a page of
            // another locale or a page that is not an app gives null.
            Assert.Equal(Guid, XapTools.GetGuidFromZuneUrl("WWW.WindowsPhone.com/ZH-cn/Apps/" + Guid, "zh-CN"));
            Assert.Null(XapTools.GetGuidFromZuneUrl("www.windowsphone.com/en-US/apps/" + Guid, "zh-CN"));
            Assert.Null(XapTools.GetGuidFromZuneUrl("www.windowsphone.com/zh-CN/marketplace", "zh-CN"));
        }

        [Fact]
        public void GridViewColumHeaderToXapModelPropertyName_GivesTheSortPathOfEachColumn()
        {
            // The keys are the Chinese column titles as the list shows them, and Guid maps to the
            // top-level AppGuid rather than to AppProperties.
            Assert.Equal("AppProperties.AppName", XapTools.GridViewColumHeaderToXapModelPropertyName("应用名"));
            Assert.Equal("AppProperties.AppRatingStar", XapTools.GridViewColumHeaderToXapModelPropertyName("星级"));
            Assert.Equal("AppProperties.AppSize", XapTools.GridViewColumHeaderToXapModelPropertyName("尺寸"));
            Assert.Equal("AppGuid", XapTools.GridViewColumHeaderToXapModelPropertyName("Guid"));
        }
    }
}
