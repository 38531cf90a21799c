/*
 * Registers the auto-mount service with Windows when the assembly is installed. The process
 * installer runs it under the LocalSystem account with no user name or password. The service
 * installer sets its service name, display name and description, and makes it depend on
 * LtfsMgmtSvc, so Windows starts that service first.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace LtfsAtMntSvc
{
//■■━━┻━━━┻━━━┻━━━━━━━┻━━━┻━━━━━━━┻━━━━━━━━━━━━╋
    [RunInstaller(true)]
    public class CLtfsAtMntSvcInstaller : Installer
    {
// private members
        private IContainer components;              // required by Designer
        
        private ServiceProcessInstaller m_roAtMntServiceProcessInstaller;
        private ServiceInstaller m_roAtMntServiceInstaller;

// public constractors
        public CLtfsAtMntSvcInstaller()
        {
            InitializeComponent();
        }

// protected methods
        protected override void Dispose(bool disposing)
        {
            if( disposing && components != null ) components.Dispose();
            base.Dispose(disposing);
        }

// private methods

        private void InitializeComponent()
        {
            this.m_roAtMntServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.m_roAtMntServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // m_roAtMntServiceProcessInstaller
            // 
            this.m_roAtMntServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.m_roAtMntServiceProcessInstaller.Password = null;
            this.m_roAtMntServiceProcessInstaller.Username = null;
            // 
            // m_roAtMntServiceInstaller
            // 
            this.m_roAtMntServiceInstaller.Description = "Automatically mounts LTFS";
            this.m_roAtMntServiceInstaller.DisplayName = "LTFS Auto Mount Service";
            this.m_roAtMntServiceInstaller.ServiceName = "LtfsAtMntSvc";
            this.m_roAtMntServiceInstaller.ServicesDependedOn = new string[] {
        "LtfsMgmtSvc"};
            // 
            // LtfsAtMntSvcInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.m_roAtMntServiceProcessInstaller,
            this.m_roAtMntServiceInstaller});

        }
//□□□□□□□□□□□□□□□┒　　　　　　　　　　　　　　　　　┃
    }
//■■━━━━━━━━━━━━━━┛　　　　　　　　　　　　　　　　　┃
}
