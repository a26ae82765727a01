/*
 * Makes the program run elevated. At startup it checks whether the current Windows user is in the
 * Administrators role. If not, it relaunches the executable through an elevation prompt and ends
 * this process.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Windows;

namespace obrovik
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CheckAdministrator();
            StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.RelativeOrAbsolute);
        }
        private void CheckAdministrator()
        {
            System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());

            // The "runas" verb only takes effect with UseShellExecute set, which is why both are
            // set together below.
            if (!principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
            {
                ProcessStartInfo startinfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().CodeBase);
                startinfo.UseShellExecute = true;
                startinfo.Verb = "runas"; //设定启动模式为系统管理员模式

                try
                {
                    Process.Start(startinfo);
                }
                catch
                {
                }
                // Exits with code 0 whether the relaunch started or was declined, so only an
                // elevated process goes on to set StartupUri.
                Environment.Exit(0);
            }
        }
    }
}
