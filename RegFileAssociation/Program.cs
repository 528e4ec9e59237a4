/*
 * Registers a file type and a link scheme for an EzMarket2.exe placed in the program's own folder,
 * by writing keys under HKEY_CLASSES_ROOT and the current user's Explorer settings. Main runs the
 * file association first, then the link scheme, printing progress and waiting for a key press. All
 * writers share the static ExePath and IconPath strings, and the two check methods compare stored
 * values against those same strings. Errors in the class-root writes are not caught, so one
 * failure ends the run before the later steps.
 */
using System;
using System.Security.AccessControl;
using Microsoft.Win32;
namespace RegFileAssociation
{

    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("正在关联EzMarket2...");

            AssociationTools.SetFileAssociation();
            Console.WriteLine("正在注册URL协议...");
            AssociationTools.RegisterUrlProtocol();
            Console.WriteLine("关联设置完成，按任意键退出");

            Console.ReadKey();
        }

    }



    public class AssociationTools
    {
        /// <summary>
        /// Command line stored as the default value of each command key. With BaseDirectory C:\App\
        /// it becomes "C:\App\EzMarket2.exe","%1", including the quotes, where %1 is the path or
        /// link the shell passes in.
        /// </summary>
        static string ExePath = string.Concat("\"", AppDomain.CurrentDomain.BaseDirectory, "EzMarket2.exe\",\"%1\"");
        static string IconPath = string.Concat(AppDomain.CurrentDomain.BaseDirectory, "xapIcon.ico");

        /// <summary>
        /// Matches the default value SetXap gives .xap and the key name SetEzMarketXap creates, so
        /// the per-user choice points at the registered type.
        /// </summary>
        static string Progid = "ezmarket.xap";

        public static void RegisterUrlProtocol()
        {
            // CreateSubKey opens the key if it already exists, so a rerun overwrites values rather
            // than failing.
            RegistryKey root = Registry.ClassesRoot.CreateSubKey("ezmarket");

            root.SetValue(null, "URL:EzMarket Protocol");

            // CheckUrlAssociation only tests that a "URL Protocol" value is present; it does not
            // read the value's content.
            root.SetValue("URL Protocol", ExePath);

            RegistryKey defIcon = root.CreateSubKey("DefaultIcon");

            RegistryKey shell = root.CreateSubKey("shell");

            RegistryKey open = shell.CreateSubKey("open");

            RegistryKey command = open.CreateSubKey("command");

            command.SetValue(null, ExePath);

            // Handles are closed from the deepest key outward.
            command.Close();
            open.Close();
            shell.Close();
            defIcon.Close();
            root.Close();
        }

        /// <summary>
        /// Writes the three class keys first, then the .xap extension key that points at
        /// ezmarket.xap, and finally the per-user choice for the same type.
        /// </summary>
        public static void SetFileAssociation()
        {
            //注册表
            SetXapFile();
            SetXap();
            SetXapAutoFile();
            SetEzMarketXap();
           SetUserChoice();
        }
        /// <summary>
        /// 检查文件关联是否正常
        /// </summary>
        public static bool CheckFileAssociation()
        {
            bool result = true;

            //IconPath
            RegistryKey root = Registry.ClassesRoot.CreateSubKey("xapfile");
            // Because CreateSubKey creates missing keys, checking an unregistered machine leaves
            // empty keys behind. Their null default converts to an empty string, which fails the
            // comparison and yields false.
            RegistryKey defIcon = root.CreateSubKey("DefaultIcon");
            if (Convert.ToString(defIcon.GetValue(null)) != IconPath)
                result = false;
            RegistryKey shell = root.CreateSubKey("shell");
            RegistryKey open = shell.CreateSubKey("open");
            RegistryKey command = open.CreateSubKey("command");
            // Both tests run even when the first fails, so every opened key is still closed before
            // returning.
            if (Convert.ToString(command.GetValue(null)) != ExePath)
                result = false;

            command.Close();
            open.Close();
            shell.Close();
            defIcon.Close();
            root.Close();
            return result;
        }
        /// <summary>
        /// 检查链接关联是否正常
        /// </summary>
        public static bool CheckUrlAssociation()
        {
            // True only when the key is still a link scheme and its open command is the one
            // written by RegisterUrlProtocol.
            RegistryKey root = Registry.ClassesRoot.CreateSubKey("ezmarket");
            RegistryKey command = root.CreateSubKey(@"shell\open\command");
            // A missing URL Protocol value short-circuits the expression and skips the command
            // comparison.
            bool result = root.GetValue("URL Protocol") != null && Convert.ToString(command.GetValue(null)) == ExePath;
            command.Close();
            root.Close();
            return result;
        }
        static void SetEzMarketXap()
        {
            RegistryKey root = Registry.ClassesRoot.CreateSubKey("ezmarket.xap");
            root.SetValue(null, "Windows Phone 7 应用程序安装包");
            root.SetValue("FriendlyTypeName", "Windows Phone 7 应用程序安装包");

            // 图标
            RegistryKey defIcon = root.CreateSubKey("DefaultIcon");
            defIcon.SetValue(null, IconPath);

            CreateShellOpenCommand(root);

            root.Close();

        }
        static void SetUserChoice()
        {
            // The outer empty catch swallows any failure in this method, so SetFileAssociation
            // still finishes when the user choice is not written.
            try
            {
                // Each call opens or creates one level of the Explorer per-extension path under
                // the current user.
                RegistryKey root = Registry.CurrentUser.CreateSubKey("Software")
                   .CreateSubKey("Microsoft")
                   .CreateSubKey("Windows")
                   .CreateSubKey("CurrentVersion")
                   .CreateSubKey("Explorer")
                   .CreateSubKey("FileExts")
                   .CreateSubKey(".xap");
                try
                {
                    // DeleteSubKey throws when UserChoice is absent, and the empty catch ignores
                    // that. Deleting first means the recreated key holds only the Progid value.
                    root.DeleteSubKey("UserChoice");
                }
                catch { }
                RegistryKey keyUserChoice = root.CreateSubKey("UserChoice");
                keyUserChoice.SetValue("Progid", Progid);
            }
            catch { }
        }
        static void SetXap()
        {
            RegistryKey root = Registry.ClassesRoot.CreateSubKey(".xap");

            // Points the extension at the type key that SetEzMarketXap fills in.
            root.SetValue(null, "ezmarket.xap");

            root.SetValue("Treatment", 1);
            root.SetValue("TypeOverlay", "");


            RegistryKey shellex = root.CreateSubKey("shellex");
            RegistryKey keyTmp = shellex.CreateSubKey("{8895b1c6-b41f-4c1c-a562-0d564250836f}");
            keyTmp.SetValue(null, "{54fbced6-1086-4966-b1af-1091bc939c80}");

            keyTmp = shellex.CreateSubKey("{e357fccd-a995-4576-b01f-234630154e96}");
            keyTmp.SetValue(null, "{4180cd3b-4e73-40c7-8a22-92202837d23e}");

            //  右健菜单
            RegistryKey shell = root.CreateSubKey("shell");
            // Adds an extra context-menu verb whose label is the default value. It runs the same
            // command line as the open verb.
            RegistryKey keyXDeploy = shell.CreateSubKey("XDeploy");
            keyXDeploy.SetValue(null, "部署");

            RegistryKey keyXDeployCommand = keyXDeploy.CreateSubKey("command");
            keyXDeployCommand.SetValue(null, ExePath);
            keyXDeployCommand.Close();
            keyXDeploy.Close();
            shell.Close();
            root.Close();


        }

        static void SetXapAutoFile()
        {
            // This type gets only an open command, with no icon or display name.
            RegistryKey root = Registry.ClassesRoot.CreateSubKey("xap_auto_file");

            CreateShellOpenCommand(root);

            root.Close();
        }
        static void SetXapFile()
        {
            // xapfile
            RegistryKey root = Registry.ClassesRoot.CreateSubKey("xapfile");

            // 图标
            RegistryKey defIcon = root.CreateSubKey("DefaultIcon");
            defIcon.SetValue(null, IconPath);

            CreateShellOpenCommand(root);

            root.Close();
        }

        // 设置ShellOpenCommand
        static  void CreateShellOpenCommand( RegistryKey key)
        {
            // Shared by SetXapFile, SetXapAutoFile and SetEzMarketXap. It closes the keys it
            // creates but leaves the passed key open for the caller to close.
            RegistryKey shell = key.CreateSubKey("shell");
            RegistryKey open = shell.CreateSubKey("open");
            RegistryKey command = open.CreateSubKey("command");
            command.SetValue(null, ExePath);
            command.Close();
            open.Close();
            shell.Close();
        }
    }
}
