/*
 * Installs the service to run as LocalSystem with automatic start, using the name, display name
 * and description defined on DataProviderService, and starts it as soon as installation finishes.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TalvoNix.MiteTec.Service
{
    [RunInstaller(true)]
    public class DataProviderServiceInstaller : Installer
    {
        private ServiceProcessInstaller mServiceProcessInstaller;
        private ServiceInstaller mServiceInstaller;
        private System.ComponentModel.IContainer components;

        public DataProviderServiceInstaller()
        {
            this.InitializeComponent();

            this.mServiceProcessInstaller = new ServiceProcessInstaller();
            // LocalSystem needs no credentials, so Username and Password are left null.
            this.mServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.mServiceProcessInstaller.Password = null;
            this.mServiceProcessInstaller.Username = null;

            this.mServiceInstaller = new ServiceInstaller();
            this.mServiceInstaller.DisplayName = DataProviderService.ServiceDisplayName;
            // This must match DataProviderService.ServiceName, because both come from ServiceFullName.
            this.mServiceInstaller.ServiceName = DataProviderService.ServiceFullName;
            this.mServiceInstaller.Description = DataProviderService.ServiceDescription;
            this.mServiceInstaller.StartType = ServiceStartMode.Automatic;

            // Both installers are added as children, so installing this one registers the process
            // account and the service together.
            this.Installers.AddRange(new Installer[] { this.mServiceProcessInstaller, this.mServiceInstaller });
            this.AfterInstall += this.HandleAfterInstall;
        }

        private void HandleAfterInstall(object sender, InstallEventArgs e)
        {
            // Starts the service right after installation, looked up by the same ServiceFullName
            // it was registered under.
            ServiceController myController = new ServiceController(DataProviderService.ServiceFullName);
            myController.Start();

        }

        #region Component Designer generated code
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

    }
}
