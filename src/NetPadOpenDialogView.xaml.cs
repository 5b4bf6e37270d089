/*
 * Hosts an embedded web browser for a drawing board inside a draggable dialog, driven by messenger
 * events rather than direct calls. ShowNormal and ShowShareView both load a URL through ShowWeb
 * and differ only in whether the browser area gets a fixed 762 by 426 size and an outer border.
 * CloseNetPadWindow tears the browser down, CallWebSave passes heading, summary and jurisdiction
 * into the page's Save script, and SelectTitle focuses the title box. The browser field is shared
 * by these handlers: ShowWeb creates it once and reuses it, and CloseWeb disposes it and sets it
 * to null so the next show builds a fresh one.
 */
using DalviTra.CefSharpWeb;
using DalviTraTools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalviTra
{
    /// <summary>
    /// NetPadOpenDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class NetPadOpenDialogView : UserControl
    {
        /// <summary>
        /// Overwritten by each constructor call, so it refers to the view built last.
        /// </summary>
        public static NetPadOpenDialogView Instance;
        /// <summary>
        /// Null until the first ShowWeb and again after CloseWeb; CallWebSave does nothing while it
        /// is null.
        /// </summary>
        public ICefBrowser browser = null;
        /// <summary>
        /// 判断鼠标是否按下
        /// </summary>
        private bool isPress = false;
        /// <summary>
        /// 坐标控制
        /// </summary>
        private double maxX, maxY, spanLeft, spanTop;
        public NetPadOpenDialogView()
        {
            InitializeComponent();
            this.DataContext = NetPadOpenDialogManager.Instance;
            AlertViewCheckManager.CheckWithCefHide(this);
            Instance = this;
            // The title bar is the drag handle, and the three handlers work as a set: a press
            // captures the mouse and records the grab offset, a move repositions the window, and a
            // release ends the drag.
            Title.MouseLeftButtonDown += Title_MouseLeftButtonDown;
            Title.MouseLeftButtonUp += Title_MouseLeftButtonUp;
            Title.MouseMove += Title_MouseMove;

            //打开画板对话框
            MessengerHelper.Register(this, NetPadEvents.ShowNormal, (msg) =>
            {
                // A null payload is logged and ignored, which leaves any page already shown as it
                // is.
                if (msg.data == null)
                {
                    LogHelper.Log("画板网址为空，无法打开");
                    return;
                }
                // Normal mode fixes the browser area at 762 by 426 and shows the outer border
                // around it.
                webGrid.Width = 762;
                webGrid.Height = 426;
                outBorder.Visibility = Visibility.Visible;
                ShowWeb(msg.data as string);
            });
            //新分享打开画板
            MessengerHelper.Register(this, NetPadEvents.ShowShareView, (msg) =>
            {
                if (msg.data == null)
                {
                    LogHelper.Log("画板网址为空，无法打开");
                    return;
                }
                // NaN width and height return the browser area to automatic sizing, and the outer
                // border is hidden.
                webGrid.Width = double.NaN;
                webGrid.Height = double.NaN;
                outBorder.Visibility = Visibility.Collapsed;
                ShowWeb(msg.data as string);
            });
            //关闭窗口
            MessengerHelper.Register(this, NetPadEvents.CloseNetPadWindow, msg =>
            {
                CloseWeb();
            });
            //Save
            MessengerHelper.Register(this, NetPadEvents.CallWebSave, msg =>
             {
                 if (browser != null)
                 {
                     NetPadExtStyle data = msg.data as NetPadExtStyle;
                     try
                     {
                         // Each argument passes through EscapeJs because it is spliced inside a
                         // single-quoted JavaScript literal, where a raw quote or line break would
                         // end the literal early. For example, a heading of It's is sent as It\'s.
                         // Any exception from the call is caught and logged, so a failed save
                         // leaves the dialog open.
                         browser.ExecuteJavaScriptAsync("Save('" + EscapeJs(data.heading) + "','" + EscapeJs(data.summary) + "','" + EscapeJs(data.jurisdiction) + "');");
                     }
                     catch (Exception e)
                     {
                         LogHelper.Log("画板网页调用save出错");
                         LogHelper.Log(e);
                     }
                 }
             });
            //编辑画板的时候选中标题
            MessengerHelper.Register(this, NetPadEvents.SelectTitle, delegate
              {
                  // Queued on the dispatcher, so the selection and keyboard focus are applied
                  // after the message handler returns.
                  DispatcherHelper.BeginInvoke(() =>
                  {
                      txtTitle.SelectAll();
                      Keyboard.Focus(txtTitle);
                  });
              });
        }

        /// <summary>
        /// Converts any value to text and escapes it for a single-quoted JavaScript literal; null
        /// or empty input gives an empty string. Backslashes are doubled first so that the
        /// backslashes added by the later replacements are not doubled again. For example, a\b'c
        /// becomes a\\b\'c. U+2028 and U+2029 are escaped because JavaScript can read them as line
        /// terminators inside a literal.
        /// </summary>
        private static string EscapeJs(object value)
        {
            string text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return text.Replace("\\", "\\\\")
                       .Replace("'", "\\'")
                       .Replace("\r", "\\r")
                       .Replace("\n", "\\n")
                       .Replace("\u2028", "\\u2028")
                       .Replace("\u2029", "\\u2029");
        }

        private void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isPress = true;
            #region 坐标控制
            // The largest left and top keep PictureWindow inside canvas. They use PictureWindow's
            // set Width and Height, not its actual size.
            maxX = canvas.ActualWidth - PictureWindow.Width;
            maxY = canvas.ActualHeight - PictureWindow.Height;
            // Capture keeps move and release events coming to Title even when the pointer leaves
            // it during a fast drag.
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
                // Subtracting the grab offset keeps the grabbed point under the pointer. Example:
                // grabbed at 30,10 with the pointer at 200,150 on canvas gives left 170 and top
                // 140, and these are then clamped to the range 0 to maxX and 0 to maxY.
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
            // Releasing capture and clearing isPress ends the drag, so later moves are ignored
            // until the next press.
            Title.ReleaseMouseCapture();
            spanLeft = spanTop = 0;
            isPress = false;
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops presses inside the panel from bubbling to the
            // control's ancestors.
            e.Handled = true;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Centres PictureWindow using actual sizes. This runs on every visibility change,
            // including when the control is hidden.
            Canvas.SetLeft(PictureWindow, this.ActualWidth / 2 - PictureWindow.ActualWidth / 2);
            Canvas.SetTop(PictureWindow, this.ActualHeight / 2 - PictureWindow.ActualHeight / 2);
        }
        private void CloseBtn_n_Click(object sender, RoutedEventArgs e)
        {
            // Only collapses the control; the browser stays alive until a CloseNetPadWindow
            // message arrives.
            this.Visibility = Visibility.Collapsed;
        }

        private void CloseWeb()
        {
            // Queued at Normal priority on the control's dispatcher. The browser is disposed only
            // when webGrid holds a child, which ShowWeb adds at the same moment it creates the
            // browser.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                txtTitle.SelectionLength = 0;
                if (webGrid.Children.Count > 0)
                {
                    webGrid.Children.Clear();
                    browser.Dispose();
                    browser = null;
                }
            }));
        }
        private void ShowWeb(string url)
        {
            // The first call creates the browser with the URL and adds it to webGrid. Later calls
            // reuse it and load the new URL with the current access token.
            if (browser == null)
            {
                browser = WebBrowserHelper.CreateBrowser(url);
                webGrid.Children.Add(browser as UIElement);
            }
            else
            {
                browser.LoadUrl(url, UserInfo.Token.access_token);
            }
        }
    }
}
