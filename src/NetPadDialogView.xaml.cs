/*
 * Code-behind that loads the XAML and binds the view to the shared NetPadDialogVM instance.
 */
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// NetPadDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class NetPadDialogView : UserControl
    {
        public NetPadDialogView()
        {
            InitializeComponent();
            this.DataContext = NetPadDialogVM.Instance;
        }
    }
}
