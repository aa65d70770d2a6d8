/*
 * Holds process-wide state as static fields: the install root taken from the assembly location,
 * the settings and log paths built on it, the flags used to stop the service, and a Serilog level
 * switch. Several values are read from the appSettings section of the app config each time their
 * property is read.
 */
using System.IO;
using System.Reflection;
using Serilog.Events;
using Serilog.Core;
using Serilog;
using System.Configuration;

namespace zalreTec
{   
    public static class Global
    {
        public static string AppVersion = "1.2.3";
        /// <summary>
        /// Static initializers run in textual order, so AppPath is set before SettingsPath and the
        /// paths below it use AppPath; moving this line lower would pass null to Path.Combine,
        /// which throws.
        /// </summary>
        public static string AppPath = GetParentDirectory();
        public static string svcName = "zalreTecSvcTest";    // name of the service
        public static bool StopService = false;             // controls the framework so when calling OnStop it stops running
        /// <summary>
        /// OnStop sets StopService and then polls CanStop once a second, so the running work must
        /// set CanStop or the stop never returns.
        /// </summary>
        public static bool CanStop = false;                 // for use in console so it doesn't exit before the other process finishes.
        public static bool ConsoleStop = false;

        public static string UserSettingsFilename = "settings.json";
        public static string SettingsPath = Path.Combine(AppPath, "Settings");        
        /// <summary>
        /// Resolves to the same Settings\settings.json file under AppPath as UserSettingsPath.
        /// </summary>
        public static string DefaultSettingspath = Path.Combine(SettingsPath, UserSettingsFilename);
        public static string UserSettingsPath = Path.Combine(SettingsPath, UserSettingsFilename);
        public static int bytesWritten = 0;
        /// <summary>
        /// Starts at Information; changing its MinimumLevel at runtime affects any logger
        /// configured with this switch.
        /// </summary>
        public static LoggingLevelSwitch levelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
        public static ILogger VerboseLogger = null;

        private static string GetParentDirectory()
        {
            // Takes the folder holding the executing assembly and returns its parent, e.g.
            // C:\app\bin\x.exe gives C:\app.
            return Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
        }

        /// <summary>
        /// AppSettings gives null when the key is absent, and the value is read again on every
        /// access.
        /// </summary>
        public static string GetClientID { get { return ConfigurationManager.AppSettings["ndClientId"]; } }
        public static string GetClientSecret { get { return "YOUR_CLIENT_SECRET"; } }
        public static string GetBaseURL { get { return ConfigurationManager.AppSettings["ndBaseUrl"]; } }

        public static string GetRedirectURI { get { return "https://localhost/"; } }

        /// <summary>
        /// The trailing backslash makes the result end in a separator, e.g. C:\app\Logs\.
        /// </summary>
        public static string LogPath { get { return Path.Combine(AppPath, @"Logs\"); } }
        public static string LogND { get { return ""; } }
        public static string GetNetDocumentsRequestScope { get { return "full"; } }
        public static string GetNetDocumentsResponseType { get { return "code"; } }
        public static string GetNetDocumentsBaseLoginURL { get { return ConfigurationManager.AppSettings["ndBaseLoginUrl"]; } }


    }
}
