/*
 * A draggable resource dialog bound to the shared NetPadResourceDialogVM. Its code-behind moves
 * and closes the dialog and passes row clicks and the delete confirmation on to the view model.
 * Dragging uses the title bar, with the same press, move and release steps as the board dialog.
 * Grid_MouseLeftButtonDown and UserControl_MouseDown collapse the control, while the Content and
 * DockPanel handlers only mark events handled, so a press stopped there never bubbles up to a
 * collapsing handler. The delete panel's visibility and its cancel button drive DeleteIsOk and
 * DeleteIsShow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalviTra
{
    /// <summary>
    /// NetPadResourceDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class NetPadResourceDialogView : UserControl
    {
        public NetPadResourceDialogView()
        {
            InitializeComponent();
            this.DataContext = NetPadResourceDialogVM.Instance;
            AlertViewCheckManager.CheckWithCefHide(this);
            // The three title handlers share isPress and the offsets, so a move only repositions
            // the window between a press and a release.
            Title.MouseLeftButtonDown += Title_MouseLeftButtonDown;
            Title.MouseLeftButtonUp += Title_MouseLeftButtonUp;
            Title.MouseMove += Title_MouseMove;
        }

        #region 鼠标拖动
        /// <summary>
        /// 判断鼠标是否按下
        /// </summary>
        private bool isPress = false;
        /// <summary>
        /// 坐标控制
        /// </summary>
        private double maxX, maxY, spanLeft, spanTop;
        private void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isPress = true;
            #region 坐标控制
            // The bounds use the set Width and Height of PictureWindow, so the window stays wholly
            // inside canvas.
            maxX = canvas.ActualWidth - PictureWindow.Width;
            maxY = canvas.ActualHeight - PictureWindow.Height;
            // Capture keeps moves and the release arriving at Title even when the pointer leaves
            // it.
            Mouse.Capture(Title);
            spanLeft = e.GetPosition(Title).X;
            spanTop = e.GetPosition(Title).Y;
            #endregion
        }
        private void Title_MouseMove(object sender, MouseEventArgs e)
        {
            //鼠标按下状态下
            if (isPress)
            {
                // Example: grabbed at 20,5 with the pointer at 10,300 on canvas gives left -10,
                // which is clamped to 0, and top 295, which is clamped to maxY if larger.
                double left = e.GetPosition(canvas).X - spanLeft;
                double top = e.GetPosition(canvas).Y - spanTop;
                //水平限制
                if (left < 0)
                {
                    left = 0;
                }
                else if (left > maxX)
                {
                    left = maxX;
                }
                //垂直限制
                if (top < 0)
                {
                    top = 0;
                }
                else if (top > maxY)
                {
                    top = maxY;
                }
                //设置图片的坐标
                Canvas.SetLeft(PictureWindow, left);
                Canvas.SetTop(PictureWindow, top);
            }
        }
        private void Title_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture and clearing isPress ends the drag until the next press on the
            // title.
            Title.ReleaseMouseCapture();
            spanLeft = spanTop = 0;
            isPress = false;
        }
        #endregion
        #region 关闭窗口
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the same press does not also bubble to UserControl_MouseDown.
            this.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }
        #endregion
        private void Content_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stops presses on the content from bubbling to the handlers that collapse the
            // control.
            e.Handled = true;
        }
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press that reaches the control itself, and was not already handled by an inner
            // element, closes the dialog.
            this.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Recentres the window on every visibility change, using actual sizes, so a dragged
            // dialog reopens centred.
            Canvas.SetLeft(PictureWindow, this.ActualWidth / 2 - PictureWindow.ActualWidth / 2);
            Canvas.SetTop(PictureWindow, this.ActualHeight / 2 - PictureWindow.ActualHeight / 2);
        }
        private void CloseBtn_n_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A click on a row, once it has selected the row; the row's buttons handle their own clicks.
        /// </summary>
        private void NetPadRow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as NetPadResourceDialogVM).SingleClickCommand.Execute(null);
        }

        /// <summary>
        /// The delete confirmation opens unanswered, so that confirming sets DeleteIsOk anew.
        /// </summary>
        private void deletePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the panel becomes visible; hiding it leaves DeleteIsOk as it is.
            if (deletePanel.IsVisible)
            {
                (DataContext as NetPadResourceDialogVM).DeleteIsOk = null;
            }
        }

        /// <summary>
        /// Cancel only hides the panel and does not set DeleteIsOk.
        /// </summary>
        private void DeleteCancel_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as NetPadResourceDialogVM).DeleteIsShow = false;
        }
    }
}
