/*
 * Offers two ways on from this page, both through the parent window: donext calls showconnecting
 * and Button_Click calls showlogin. The page keeps no state besides the parent reference, which
 * ParentForm must set before either handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace obrovik
{
    /// <summary>
    /// usbplus.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class usbplus : Page
    {
        MainWindow parentform;
        public usbplus()
        {
            InitializeComponent();
        }


        private void donext(object sender, RoutedEventArgs e)
        {
           
            parentform.showconnecting();
        }

        public MainWindow ParentForm
        {
            set   //属性的set方法   ,其中value是系统内置的。
            {
                this.parentform = value;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            parentform.showlogin();
        }

    }

}
