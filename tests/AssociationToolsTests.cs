/*
 * Checks that the .xap file association and the ezmarket link scheme are written to and read back
 * from the registry of the machine, and that the settings view model reads the scheme. Every test
 * shares the xapfile and ezmarket keys under HKEY_CLASSES_ROOT, and some tests overwrite their
 * open commands with other.exe, so each test registers again before it asserts. The Registry
 * collection makes xUnit run these tests one at a time, with no overlap with any other class in
 * the same collection.
 */
using Microsoft.Win32;
using RegFileAssociation;
using Xunit;

namespace EzMarket.Tests
{
    /// <summary>
    /// Runs against the registry of the machine (under Mono, Mono's own store).
    /// </summary>
    [Collection("Registry")]
    public class AssociationToolsTests
    {
        [Fact]
        public void SetFileAssociation_IsCheckedUntilTheOpenCommandChanges()
        {
            AssociationTools.SetFileAssociation();
            Assert.True(AssociationTools.CheckFileAssociation());

            // Pointing xapfile's open command at another program must make the check fail, so the
            // check compares the command itself and not just that the keys exist.
            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"xapfile\shell\open\command"))
            {
                command.SetValue(null, "other.exe");
            }
            Assert.False(AssociationTools.CheckFileAssociation());

            AssociationTools.SetFileAssociation();
            Assert.True(AssociationTools.CheckFileAssociation());
        }

        [Fact]
        public void SetFileAssociation_UserChoiceNamesTheProgIdThatXapPointsAt()
        {
            AssociationTools.SetFileAssociation();

            // The default value of .xap names the ProgId, and Explorer's per-user UserChoice must
            // name the same one, or the user's choice would override the class registered here.
            string progId = (string)Registry.ClassesRoot.OpenSubKey(".xap").GetValue(null);
            string userChoice = (string)Registry.CurrentUser
                .OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.xap\UserChoice")
                .GetValue("Progid");
            Assert.Equal(progId, userChoice);
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command").GetValue(null));
        }

        [Fact]
        public void RegisterUrlProtocol_LeavesTheLinkSchemeWithItsOpenCommand()
        {
            AssociationTools.RegisterUrlProtocol();

            RegistryKey root = Registry.ClassesRoot.OpenSubKey("ezmarket");
            Assert.Contains("URL Protocol", root.GetValueNames());
            string command = (string)root.OpenSubKey(@"shell\open\command").GetValue(null);
            // The stored command must end with the quoted program name and the quoted %1
            // placeholder that the shell fills with the link.
            Assert.EndsWith("EzMarket2.exe\",\"%1\"", command);
        }

        [Fact]
        public void CheckUrlAssociationCmd_ChecksTheLinkSchemeAndNotTheFileAssociation()
        {
            AssociationTools.RegisterUrlProtocol();
            // The file association is broken on purpose, so IsFileAssociated must come out true
            // from the link scheme alone; breaking the scheme's own command then turns it false.
            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"xapfile\shell\open\command"))
            {
                command.SetValue(null, "other.exe");
            }
            var settings = new SettingViewModel();

            settings.CheckUrlAssociationCmd.Execute(null);
            Assert.True(settings.IsFileAssociated);

            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"ezmarket\shell\open\command"))
            {
                command.SetValue(null, "other.exe");
            }
            settings.CheckUrlAssociationCmd.Execute(null);
            Assert.False(settings.IsFileAssociated);
        }
    }
}
