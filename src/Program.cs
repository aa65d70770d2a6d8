/*
 * Sets up console and daily rolling file logging, then picks a run mode from whether the process
 * is interactive and from its arguments. A non-interactive process runs as a Windows service
 * unless its first argument is "-r". An interactive one installs or uninstalls the service with
 * "-i" or "-u" and an optional service name, and with no arguments it loops as a console. One
 * global level switch caps both log sinks, and the logger is disposed once the chosen mode
 * returns.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.ServiceProcess;
using System.Threading;
using System.Security.Principal;

namespace zalreTec
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {

            // Debug lets every level from Debug upward through, and changing Global.levelSwitch
            // later raises or lowers output for both sinks at once.
            Global.levelSwitch.MinimumLevel = LogEventLevel.Debug;

            var consoleLogger = new LoggerConfiguration()
                        .MinimumLevel.Debug()
                        .MinimumLevel.ControlledBy(Global.levelSwitch)
                        .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");


            // The file sink is added to the same configuration as the console sink, so both follow
            // the switch; a null retainedFileCountLimit keeps every daily file instead of deleting
            // old ones.
            using (var log = consoleLogger
                .WriteTo.File(Global.LogPath + @"/zalreTec.log", outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval.Day, retainedFileCountLimit: null)
                .CreateLogger())
            {
                // Static Log calls anywhere go to this logger until the using block disposes it.
                Log.Logger = log;

                /* runs the utility - checking for service flags as required */
                if (!Environment.UserInteractive)
                {
                    // "-r" lets a non-interactive launch still use the console loop.
                    if (args != null && args.Length > 0 && args[0].Equals("-r", System.StringComparison.OrdinalIgnoreCase))
                    {
                        RunAsAConsole();
                    }
                    else
                    {
                        // running as service
                        RunAsAService();
                    }
                }
                else
                {
                    // means there are command line arguments
                    if (args != null && args.Length != 0)
                    {

                        if (args[0].Equals("-i", System.StringComparison.OrdinalIgnoreCase))
                        {
                            // -i install
                            if (args.Length == 1)
                            {
                                // Global.svcName must be set before InstallMe; "-i" alone gives
                                // zalreTecSvc, while "-i Foo" installs as Foo.
                                Global.svcName = "zalreTecSvc";
                            }
                            else
                            {
                                Global.svcName = args[1];
                            }
                            SelfInstaller.InstallMe();
                        }
                        else if (args[0].Equals("-u", System.StringComparison.OrdinalIgnoreCase))
                        {
                            // -u uninstall, default svc name or the current ServiceName
                            if (args.Length == 1)
                            {
                                Global.svcName = "zalreTecSvc";
                            }
                            else
                            {
                                Global.svcName = args[1];
                            }
                            SelfInstaller.UninstallMe();
                        }
                        else
                        {
                            Console.WriteLine("Invalid argument!");
                        }
                    }
                    else
                    {
                        // no arguments running as console
                        RunAsAConsole();
                        
                    }
                }
            }        
        }

        /// <summary>
        /// Runs one forced sync, then an unforced sync about once a second with a fresh ProfileSync
        /// each pass, until Global.ConsoleStop becomes true.
        /// </summary>
        static void RunAsAConsole()
        {

            ProfileSync ps = new ProfileSync();
            ps.Execute(force: true);
            Thread.Sleep(1000);

            while (!Global.ConsoleStop)
            {
                ps = new ProfileSync();
                ps.Execute(force: false);
                Thread.Sleep(1000);
            }
                    

        }

        static void RunAsAService()
        {
            // ServiceBase.Run blocks until the service stops, so Main disposes the logger only
            // afterwards.
            ServiceBase.Run(new zalreTecSvc());
        }

    }
}
