// Stand-in for the host's browser module (CefSharp): no page is rendered. The browser shows its
// address, fetches it over HTTP and reports the result as the NetPad page's script would.
using DalviTraTools;
using System;
using System.Web;
using System.Windows.Controls;

namespace DalviTra.CefSharpWeb
{
    public enum NetPadEvents
    {
        OpenNetPad,
        UpdateNetPadUrl,
        WebLoadedResult,
        UnLogined,
        ShowNormal,
        ShowShareView,
        CloseNetPadWindow,
        CallWebSave,
        SelectTitle
    }

    public class NePadLoadedResult
    {
        public string id;
        public bool IsSuccess;
    }

    public interface ICefBrowser : IDisposable
    {
        void LoadUrl(string url, string token);
        void ExecuteJavaScriptAsync(string script);
    }

    public static class WebBrowserHelper
    {
        public static ICefBrowser CreateBrowser(string url)
        {
            StandInBrowser browser = new StandInBrowser();
            browser.LoadUrl(url, null);
            return browser;
        }
    }

    internal class StandInBrowser : TextBlock, ICefBrowser
    {
        public void LoadUrl(string url, string token)
        {
            Text = url;
            string id = HttpUtility.ParseQueryString(new Uri(url).Query)["id"];
            void Report(bool isSuccess) => MessengerHelper.Send(NetPadEvents.WebLoadedResult, new NePadLoadedResult { id = id, IsSuccess = isSuccess });
            AsynHelper.AsynDo(() => HttpHelper.Get(url, false, false, (body, response) => Report(true), (message, response) => Report(false)));
        }

        public void ExecuteJavaScriptAsync(string script)
        {
            // Only logs the script, unlike a CefSharp browser, whose ExecuteJavaScriptAsync runs
            // it in the loaded page.
            LogHelper.Log("画板网页脚本: " + script);
        }

        public void Dispose()
        {
        }
    }
}
