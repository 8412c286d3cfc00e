/*
 * Registers the maintenance service when an install tool finds this class through
 * RunInstaller(true). The service name, display name and description are derived from
 * AppProperties, and the service is set to start automatically under the LocalSystem account. The
 * running service takes its own name from AppProperties.MaintenanceServiceName, not from the name
 * built here.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Management;
using System.ServiceProcess;
using Garrivo.Reporting.Base;
using Garrivo.Reporting.Business.Utilities;
using Microsoft.Win32;

namespace Garrivo.Reporting.Service.Maintenance
{
	[RunInstaller(true)]
	public class ProjectInstaller : Installer
    {
        private IContainer components;

        private string ServiceName
        {
            get
            {
                // Example: a main service name "Svc" gives the installed name "SvcMaintenance".
                return string.Format("{0}Maintenance", AppProperties.ServiceName);
                               
            }
        }

        private string ServiceDisplayName
        {
            get
            {
                return string.Format("{0} (Maintenance)", AppProperties.ServiceDisplayName);

            }
        }

        private string ServiceDescription
        {
            get
            {
                return string.Format( "{0} Maintenance", AppProperties.ServiceDisplayName);

            }
        }

		public ProjectInstaller()
		{
			InitializeComponent();

			var serviceInstaller = new ServiceInstaller
										{
											DisplayName = ServiceDisplayName,
                                            ServiceName = ServiceName,
											Description = ServiceDescription,
											StartType = ServiceStartMode.Automatic
										};

			Installers.Add(serviceInstaller);

			var serviceProcessInstaller = new ServiceProcessInstaller
											{
												Account = ServiceAccount.LocalSystem,
												Username = null,
												Password = null
											};
			Installers.Add(serviceProcessInstaller);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		}
	}
}
