using System.Configuration.Install;
using System.Reflection;

namespace zalreTec
{
    /// <summary>
    /// Installs or uninstalls this executable as a Windows service through its installer class.
    /// </summary>
    public static class SelfInstaller
    {
        private static readonly string exePath = Assembly.GetExecutingAssembly().Location;

        public static void InstallMe()
        {
            ManagedInstallerClass.InstallHelper(new string[] { exePath });
        }

        public static void UninstallMe()
        {
            ManagedInstallerClass.InstallHelper(new string[] { "/u", exePath });
        }
    }
}
