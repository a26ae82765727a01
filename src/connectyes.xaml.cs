/*
 * Offers one way on: donext, a routed event handler, calls the parent window's shownewconsole.
 * ParentForm must be assigned before that handler runs, and the page holds no state besides that
 * reference.
 */
using System.Windows;
using System.Windows.Controls;

namespace obrovik
{
    /// <summary>
    /// connectyes.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class connectyes : Page
    {
        MainWindow parentform;
        public connectyes()
        {
            InitializeComponent();
        }


        private void donext(object sender, RoutedEventArgs e)
        {

            parentform.shownewconsole();
           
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
