/*
 * A user control bound to the shared NetPadFeedBackViewModel instance, which hides itself by
 * collapsing when its close button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// NetPadFeedBackView.xaml 的交互逻辑
    /// </summary>
    public partial class NetPadFeedBackView : UserControl
    {
        public NetPadFeedBackView()
        {
            InitializeComponent();
            this.DataContext = NetPadFeedBackViewModel.Instance;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
