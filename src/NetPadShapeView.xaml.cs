/*
 * Shows one drawing board inside a canvas shape by hosting an embedded browser. A placeholder
 * image, status text and Retry button are shown until the page reports success. Messenger events
 * drive the view: on Loaded it stores the board id in webGrid.Tag and either sends UpdateNetPadUrl
 * or reports UnLogined. UpdateNetPadUrl loads the page through ShowWeb, WebLoadedResult updates
 * the placeholder, and OpenNetPad opens the board in a separate browser window. Because every view
 * hears every message, the handlers compare the message id with webGrid.Tag or currentId so each
 * view acts only for its own board.
 */
using DalviTra.CefSharpWeb;
using DalviTraModel;
using DalviTraTools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalviTra
{
    public partial class NetPadShapeView : UserControl
    {
        /// <summary>
        /// Created by the first ShowWeb and reused afterwards; Unloaded disposes it and sets it to
        /// null, so the next Loaded creates it again.
        /// </summary>
        ICefBrowser browser = null;
        /// <summary>
        /// Id of the last load attempt. It stays empty until ShowWeb gets past the login check, and
        /// while it is empty OnWebLoadedResult ignores every result.
        /// </summary>
        string currentId = string.Empty;

        public NetPadShapeView()
        {
            InitializeComponent();
            //打开画板
            MessengerHelper.Register(this, NetPadEvents.OpenNetPad, (msg) =>
            {
                // Only the view showing that board opens it, so one window opens, not one a view.
                if (Convert.ToString(msg.data) != Convert.ToString(webGrid.Tag))
                {
                    return;
                }
                CommonUtils.OpenDalviTraBrowser(GetUrl(Convert.ToString(msg.data)));
            });
            //编辑之后更新画板URl
            MessengerHelper.Register(this, NetPadEvents.UpdateNetPadUrl, (msg) =>
            {
                // A null Tag accepts any id; otherwise only a message for this view's board gets
                // through.
                if (webGrid.Tag != null && Convert.ToString(msg.data) != Convert.ToString(webGrid.Tag))
                {
                    return;//排除有多个插件的情况
                }
                ShowWeb(Convert.ToString(msg.data));
            });
            //加载结果
            MessengerHelper.Register(this, NetPadEvents.WebLoadedResult, (msg) =>
            {
                // The payload is cast directly, so it must be a NePadLoadedResult.
                OnWebLoadedResult((NePadLoadedResult)msg.data);
            });
            //未登录的时候
            MessengerHelper.Register(this, NetPadEvents.UnLogined, (msg) =>
            {
                // This message is not filtered by id, so every shape view shows the login prompt.
                txtMsg.Text = "请登录之后再使用画板...";
                btnRetry.Visibility = Visibility.Collapsed;
                defaultImage.Visibility = Visibility.Visible;
            });

            this.Unloaded += (sender, args) =>
            {
                // Clearing webGrid first removes the browser from the visual tree before it is
                // disposed.
                webGrid.Children.Clear();
                if (browser != null)
                {
                    browser.Dispose();
                    browser = null;
                }
            };

            this.Loaded += (sender, args) =>
             {
                 NetPadExtStyle ext = (this.DataContext as IShapeBaseVM).Shape.extensionStyle as NetPadExtStyle;
                 // The board id is what UpdateNetPadUrl and the double-click read back.
                 webGrid.Tag = ext.id;
                 if (UserInfo.IfLogin)
                 {
                     UserDataUpdataManager.GetNetPadCode();
                     // The message reaches this view's own UpdateNetPadUrl handler, and views
                     // whose Tag differs drop it.
                     MessengerHelper.Send(NetPadEvents.UpdateNetPadUrl, ext.id);
                 }
                 else
                 {
                     MessengerHelper.Send(NetPadEvents.UnLogined, ext.id);
                 }
             };
        }

        private void OnWebLoadedResult(NePadLoadedResult data)
        {
            // Drops results for another board and any result that arrives before a load has
            // started.
            if (string.IsNullOrEmpty(currentId) || !currentId.Equals(data.id))
            {
                return;
            }
            if (data.IsSuccess)
            {
                // Success hides the placeholder only after the delay of 600 given to
                // TimerHelper.Deley, and the change is made through DispatcherHelper.
                TimerHelper.Deley(600, () =>
                {
                    DispatcherHelper.BeginInvoke(() =>
                    {
                        txtMsg.Text = "";
                        btnRetry.Visibility = Visibility.Collapsed;
                        defaultImage.Visibility = Visibility.Collapsed;
                    });
                });
            }
            else
            {
                // Failure shows the placeholder and Retry straight away, with no delay.
                DispatcherHelper.BeginInvoke(() =>
                {
                    txtMsg.Text = "加载失败，请检查网络后";
                    btnRetry.Visibility = Visibility.Visible;
                    defaultImage.Visibility = Visibility.Visible;
                });
            }
        }

        private string GetUrl(string padId)
        {
            // An empty id gives an empty URL without calling GetLocalNetPadURL.
            if (string.IsNullOrEmpty(padId))
            {
                return string.Empty;
            }
            return HttpParam.GetLocalNetPadURL(padId);
        }


        private void ShowWeb(string id)
        {
            // Without a login no browser is created and currentId is left unchanged, so Retry
            // reloads the previous id.
            if (!UserInfo.IfLogin)
            {
                txtMsg.Text = "请登录之后再使用画板...";
                btnRetry.Visibility = Visibility.Collapsed;
                defaultImage.Visibility = Visibility.Visible;
                return;
            }
            string url = GetUrl(id);
            // Set before the load starts, so Retry reloads this id even when the attempt throws.
            currentId = id;
            try
            {
                // The placeholder and loading text stay until a matching WebLoadedResult arrives.
                defaultImage.Visibility = Visibility.Visible;
                txtMsg.Text = "加载中...";
                btnRetry.Visibility = Visibility.Collapsed;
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
            catch (Exception e)
            {
                // The placeholder stays visible as set above, and Retry calls ShowWeb again with
                // the same currentId.
                txtMsg.Text = "加载失败，请检查网络后";
                btnRetry.Visibility = Visibility.Visible;
                LogHelper.Log("画板加载出错");
                LogHelper.Log(e);
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (UserInfo.IfLogin)
            {
                // Uses the stored Tag, so a double-click opens the same board that an OpenNetPad
                // message would open for this view.
                CommonUtils.OpenDalviTraBrowser(GetUrl(Convert.ToString(webGrid.Tag)));
            }
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            ShowWeb(currentId);
        }

        private void webGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Stops mouse moves over the browser area from bubbling further up.
            e.Handled = true;
        }

        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A wheel turn makes the browser unfocusable and switches off hit testing on webGrid.
            // It stays off until a press or the pointer entering the control turns it back on.
            if (browser != null)
            {
                UIElement element = browser as UIElement;
                if (element != null)
                {
                    element.Focusable = false;
                }
            }
            webGrid.IsHitTestVisible = false;
        }

        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press restores hit testing and gives the browser focus again.
            webGrid.IsHitTestVisible = true;
            if (browser != null)
            {
                UIElement element = browser as UIElement;
                if (element != null)
                {
                    element.Focusable = true;
                    element.Focus();
                }
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            webGrid.IsHitTestVisible = true;
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Backspace is marked handled, so it goes no further along the routed event path.
            if (e.Key == Key.Back)
            {
                e.Handled = true;
            }
        }
    }
}
