/*
 * Installer found through RunInstaller; InitializeComponent registers the RaltaZoServer service to
 * start automatically under the LocalSystem account.
 */
namespace RaltaZo.Server
{
    using System.ServiceProcess;

    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
