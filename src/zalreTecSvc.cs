/*
 * Runs as a Windows service that starts a ProfileSync pass on a one-second timer and coordinates
 * its shutdown with that work through the Global flags.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace zalreTec
{
    class zalreTecSvc : ServiceBase
    {
        private static System.Timers.Timer aTimer;
        private static bool signedIn = false;
        private IContainer components = null;


        public zalreTecSvc()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Set up a timer that triggers every second.
            aTimer = new System.Timers.Timer(1000);
            aTimer.Elapsed += OnTimedEvent;
            aTimer.Enabled = true;
        }

        [STAThread]
        private static void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Disabling the timer first keeps ticks from overlapping while Execute runs; the
            // finally block turns it back on even when Execute throws.
            aTimer.Enabled = false;
            try
            {
                ProfileSync ps = new ProfileSync();
                // The first run signs in; later runs reuse its tokens.
                ps.Execute(force: !signedIn);
                // Set only after Execute returns normally, so if the first run throws, the next
                // tick forces again.
                signedIn = true;
            }
            finally
            {
                aTimer.Enabled = true;
            }
        }

        protected override void OnStop()
        {
            Serilog.Log.Information("Service is stopping. Finishing any profiling in progress.");
            Global.StopService = true;
            // Always sleeps at least once, then loops until Global.CanStop is set; the timer is
            // stopped only after that.
            do
            {
                System.Threading.Thread.Sleep(1000);
                if (Global.CanStop)
                {
                    aTimer.Stop();
                }
            }
            while (!Global.CanStop);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = Global.svcName;
        }
    }
}
