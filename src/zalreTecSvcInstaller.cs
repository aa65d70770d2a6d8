/*
 * Registers the service to run under the NetworkService account and start automatically. Its name
 * comes from Global.svcName, the same value zalreTecSvc gives ServiceName.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace zalreTec
{
    [RunInstaller(true)]
    class zalreTecSvcInstaller : Installer
    {
        public zalreTecSvcInstaller()
        {
            var serviceProcessInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();

            //set the privileges
            serviceProcessInstaller.Account = ServiceAccount.NetworkService;

            serviceInstaller.ServiceName = Global.svcName;
            serviceInstaller.DisplayName = "Solrelin/NetDocuments Workspace Creation Tool";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceInstaller.Description = "Solrelin/NetDocuments Workspace Creation Tool";
            // The process installer supplies the account; the service installer supplies the name,
            // display text and start mode.
            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }

        private void InitializeComponent()
        {
        }
    }
}
