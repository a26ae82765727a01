/*
 * Offers one way on: donext, a routed event handler, calls the parent window's showusbplus.
 * ParentForm must be assigned before that handler runs, and the page keeps no other state.
 */
using System.Windows;
using System.Windows.Controls;

namespace obrovik
{
    /// <summary>
    /// connectno.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class connectno : Page
    {
        MainWindow parentform;
        public connectno()
        {
            InitializeComponent();
        }


        private void donext(object sender, RoutedEventArgs e)
        {

            parentform.showusbplus();

        }

        public MainWindow ParentForm
        {
            set   //属性的set方法   ,其中value是系统内置的。
            {
                this.parentform = value;
            }
        }

    }

}
