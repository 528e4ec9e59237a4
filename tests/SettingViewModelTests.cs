/*
 * Puts an icon into a nested folder of FetchHelper's image cache and checks that the settings
 * command removes the whole cache folder, not just its files.
 */
using System.IO;
using EzMarket.WP7Tools.XapTools;
using Xunit;

namespace EzMarket.Tests
{
    public class SettingViewModelTests
    {
        [Fact]
        public void CleanUpImageCacheCmd_DeletesTheImageCache()
        {
            string image = Path.Combine(FetchHelper.Image_Save_Temp_Path, "App1.0_[guid]", "icon_64.png");
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            File.WriteAllBytes(image, TestXap.Icon);

            new SettingViewModel().CleanUpImageCacheCmd.Execute(null);

            Assert.False(Directory.Exists(FetchHelper.Image_Save_Temp_Path));
        }
    }
}
