/*
 * Login page for the main window. It pre-fills saved credentials, sends them to the server as a
 * GET query and, on success, hands the account details to the owning MainWindow. It then saves or
 * wipes the remembered values according to the two checkboxes. A failed reply is mapped from its
 * errorCode to a localized message looked up with TryFindResource. ParentForm has to be set before
 * a login succeeds: with no parent the success path throws, and the catch shows the generic error
 * message.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace obrovik
{
    /// <summary>
    /// login.xaml 的交互逻辑
    /// </summary>
    public partial class login : Page
    {
        
        /// <summary>
        /// Owning window, set through ParentForm. It receives the username, avatar and token, and
        /// is told to switch views after a successful login.
        /// </summary>
        private MainWindow parentform;

        public login()
        {
            InitializeComponent();
            // The fields are filled only when the stored flag is exactly "1"; an empty or any
            // other value leaves them blank.
            string isrememberpd = appconfigtool.GetSettingString("isrememberpd");
            if ("1".Equals(isrememberpd))
            {
                this.username.Text = appconfigtool.GetSettingString("username");
                this.password.Password = appconfigtool.GetSettingString("password");
            }
        }

        private void dologin(object sender, RoutedEventArgs e)
        {
            try
            {
                if ("".Equals(this.username.Text))
                {
                    MessageBox.Show(this.TryFindResource("loginalert1") as string);
                    return;
                }
                if ("".Equals(this.password.Password))
                {
                    MessageBox.Show(this.TryFindResource("loginalert2") as string);
                    return;
                }
                // Both values are escaped so characters such as & or = cannot split the query; a
                // password a&b is sent as a%26b. The reply must be JSON, otherwise Parse throws
                // into the catch below.
                JObject jo = JObject.Parse(httptool.httptool.httpget(
                   httptool.httptool.domainstr + "accounts/login?username=" + Uri.EscapeDataString(this.username.Text) + "&password=" + Uri.EscapeDataString(this.password.Password), ""));
                if ("success".Equals((string)jo["result"]))
                {
                    parentform.username = this.username.Text;
                    parentform.avatar = (string)jo["account"]["avatar"];
                    parentform.tokenid = (string)jo["token_id"];
                    // Auto-login saves everything remember-password saves and also sets
                    // isautologin, so both flags end up "1" together.
                    if (this.autologin.IsChecked == true)
                    {
                        appconfigtool.UpdateSettingString("username", this.username.Text);
                        appconfigtool.UpdateSettingString("password", this.password.Password);
                        appconfigtool.UpdateSettingString("avatar", (string)jo["account"]["avatar"]);
                        appconfigtool.UpdateSettingString("isrememberpd", "1");
                        appconfigtool.UpdateSettingString("isautologin", "1");
                    }
                    else
                    {
                        // Without auto-login, isautologin is always cleared, and the
                        // remember-password box then decides whether the other keys are saved or
                        // emptied.
                        appconfigtool.UpdateSettingString("isautologin", "");
                        if (this.rememberpd.IsChecked == true)
                        {
                            appconfigtool.UpdateSettingString("username", this.username.Text);
                            appconfigtool.UpdateSettingString("password", this.password.Password);
                            appconfigtool.UpdateSettingString("avatar", (string)jo["account"]["avatar"]);
                            appconfigtool.UpdateSettingString("isrememberpd", "1");
                        }
                        else
                        {
                            // Emptying the keys, rather than leaving old values, keeps the
                            // constructor from pre-filling stale credentials next time.
                            appconfigtool.UpdateSettingString("username", "");
                            appconfigtool.UpdateSettingString("password", "");
                            appconfigtool.UpdateSettingString("avatar", "");
                            appconfigtool.UpdateSettingString("isrememberpd", "");
                        }
                    }
                    // Runs last, after the parent's fields and all settings keys have been
                    // updated.
                    parentform.showusbplus();

                }
                else
                {
                    // An errorCode that matches none of the three known values, including a
                    // missing one, falls through to loginalert6.
                    if ("permission_denied".Equals((string)jo["errorCode"]))
                    {
                        MessageBox.Show(this.TryFindResource("loginalert3") as string);
                    }
                    else if ("missing_data".Equals((string)jo["errorCode"]))
                    {
                        MessageBox.Show(this.TryFindResource("loginalert4") as string);
                    }
                    else if ("account_require_verify".Equals((string)jo["errorCode"]))
                    {
                        MessageBox.Show(this.TryFindResource("loginalert5") as string);
                    }
                    else
                    {
                        MessageBox.Show(this.TryFindResource("loginalert6") as string);
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches network or parse failures, a reply without account.avatar, and a
                // parentform that was never set.
                MessageBox.Show(this.TryFindResource("newconsole22") as string);
            }
        }
        private void goregister(object sender, RoutedEventArgs e)
        {
            Process myP = new Process();
            // The page is opened through the process start; Close below only frees this Process
            // object, not whatever it launched.
            myP.StartInfo.FileName = "http://console.example/register/";
            myP.Start();
            myP.Close();
        }

        private void gogetpd(object sender, RoutedEventArgs e)
        {
            Process myP = new Process();
            myP.StartInfo.FileName = "http://console.example/register/forget-password.html";
            myP.Start();
            myP.Close();
        }
        /// <summary>
        /// Write-only setter for parentform; the page never reads the window back through it.
        /// </summary>
        public MainWindow ParentForm
        {
            set
            {
                this.parentform = value;
            }
        }
    }
}
