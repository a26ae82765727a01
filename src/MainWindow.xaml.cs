/*
 * Hosts the application's single window: it picks the UI language, may log in automatically, and
 * then swaps six pages in and out of one content control. The constructor checks internet access
 * and loads the ZH or EN resource dictionary and guide image. It then registers itself with
 * operatedevice and either auto-logs in and shows the USB page or shows the login page. Each show
 * method creates its page on first use, gives it this window as ParentForm and reuses that
 * instance later. The public fields username, avatar, tokenid and isconnectnet hold session
 * values; tokenid is set here when auto-login succeeds.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using obrovik;

namespace obrovik
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Page fields stay null until their show method first runs, so a page keeps its state when
        /// the user leaves it and comes back.
        /// </summary>
        public login loginpage;
        public newconsole newconsolepage;
        public usbplus usbpluspage;
        public connecting connectingpage;
        public connectno connectnopage;
        public connectyes connectyespage;

        public string _currentLan = string.Empty;
        public MainWindow()
        {
            //判断网络连接

            if(httptool.httptool.IsConnectedInternet())
            {
                // Field initializers run before the constructor body, so this "1" is not
                // overwritten by the empty default declared below.
                isconnectnet = "1";
            }


            //语言设置
            _currentLan = "".Equals(appconfigtool.GetSettingString("language")) ? "ZH" : appconfigtool.GetSettingString("language");
            ResourceDictionary myResourceDictionary = new ResourceDictionary();

            // fobg only exists after InitializeComponent, so the guide image is set after this
            // call.
            InitializeComponent();
            // Only the exact value "ZH" selects Chinese; an empty setting became "ZH" above, and
            // any other value falls through to English.
            if(_currentLan=="ZH")
            {
                myResourceDictionary.Source = new Uri("Resources\\Language\\ZH.xaml", UriKind.Relative);
                fobg.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/guide.png"));
            }
            else
            {
                myResourceDictionary.Source = new Uri("Resources\\Language\\EN.xaml", UriKind.Relative);
                fobg.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/guideEN.png"));
            }
            
            // This swaps the first merged dictionary rather than adding one, so the application
            // resources must already hold one at index 0. This line is outside the try, so a
            // failure here is not caught.
            Application.Current.Resources.MergedDictionaries[0] = myResourceDictionary;
            try
            {
                //设置窗口对象
                operatedevice.instance.ParentForm = this;
                //判断是否要自动登录
                string isautologin = appconfigtool.GetSettingString("isautologin");
                if ("1".Equals(isautologin))
                {
                    if("1".Equals(isconnectnet))
                    {
                        // The credentials are URI-escaped so characters such as & or = in them do
                        // not break the query string.
                        string loginresult = httptool.httptool.httpget(httptool.httptool.domainstr + "accounts/login?username="
                        + Uri.EscapeDataString(appconfigtool.GetSettingString("username")) + "&password=" + Uri.EscapeDataString(appconfigtool.GetSettingString("password")), "");
                        // A reply that is not JSON makes Parse throw, which leads to the login
                        // page through the catch.
                        var resultobj = JObject.Parse(loginresult);
                        //用户名密码正确
                        if ("success".Equals((string)resultobj["result"]))
                        {
                            tokenid = (string)resultobj["token_id"];
                        }
                    }
                   
                    // The USB page is shown even when offline or when the server rejects the
                    // credentials; in those cases tokenid stays empty.
                    showusbplus();
                }
                else
                {
                    showlogin();
                }
            }catch(Exception)
            {
                //自动登录失败（无应答或应答无法解析），显示登录页面
                showlogin();
            }

            
        }

        public string username = "";

        public string avatar = "";

        public string tokenid = "";

        /// <summary>
        /// This is "1" only when the constructor's internet check succeeded, and it gates the
        /// auto-login request.
        /// </summary>
        public string isconnectnet = "";

        /// <summary>
        /// 显示登录页面
        /// </summary>
        public void showlogin()
        {
            if(loginpage==null)
            {
                loginpage = new login();
                loginpage.ParentForm = this;
            }
           
            // Each call wraps the cached page in a new Frame, so only the page instance is reused,
            // not its host.
            maincontentctrl.Content = new Frame
            {
                Content = loginpage
            };
           
        }
        /// <summary>
        /// 显示扫描页面
        /// </summary>
        public void shownewconsole()
        {
            if (newconsolepage == null)
            {
                newconsolepage = new newconsole();
                newconsolepage.ParentForm = this;
            }
            maincontentctrl.Content = new Frame
            {
                Content = newconsolepage
            };
        }
        /// <summary>
        /// 显示插入设备页面
        /// </summary>
        public void showusbplus()
        {
           
            if (usbpluspage == null)
            {
                usbpluspage = new usbplus();
                usbpluspage.ParentForm = this;
            }
            maincontentctrl.Content = new Frame
            {
                Content = usbpluspage
            };
        }
        /// <summary>
        /// 显示正在通过网络连接设备
        /// </summary>
        public void showconnecting()
        {
            if (connectingpage == null)
            {
                connectingpage = new connecting();
                connectingpage.ParentForm = this;
            }
            maincontentctrl.Content = new Frame
            {
                Content = connectingpage
            };
        }
        /// <summary>
        /// 显示无法连接上设备
        /// </summary>
        public void showconnectno()
        {
            if (connectnopage == null)
            {
                connectnopage = new connectno();
                connectnopage.ParentForm = this;
            }
            maincontentctrl.Content = new Frame
            {
                Content = connectnopage
            };
        }
        /// <summary>
        /// 已经连接上可以配置设备
        /// </summary>
        public void showconnectyes()
        {
            if (connectyespage == null)
            {
                connectyespage = new connectyes();
                connectyespage.ParentForm = this;
            }
            maincontentctrl.Content = new Frame
            {
                Content = connectyespage
            };
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This closes the guide overlay whose background image was chosen by language in the
            // constructor.
            guide.IsOpen = false;
        }
    }
}
