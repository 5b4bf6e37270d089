// Stand-in for the whiteboard host program that loads the plug-in: its HTTP and download helpers.
// Each request is made for real and is done before the call returns.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DalviTra
{
    public class ResponseModel
    {
        public string data;

        public T GetData<T>()
        {
            return fastJSON.JSON.ToObject<T>(data);
        }
    }

    public static class HttpHelper
    {
        public static bool IfNetworkReachable = true;

        /// <summary>
        /// A GET; success gets the body in ResponseModel.data, any failure gets its message.
        /// </summary>
        public static void Get(string url, bool isPlay, bool isRefresh, Action<string, ResponseModel> success, Action<string, ResponseModel> fail)
        {
            string body;
            try
            {
                body = Request(url, "GET", null);
            }
            catch (Exception e)
            {
                fail?.Invoke(e.Message, new ResponseModel());
                return;
            }
            success?.Invoke(body, new ResponseModel { data = body });
        }

        internal static string Request(string url, string method, string body)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                if (body == null)
                {
                    return client.DownloadString(url);
                }
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, method, body);
            }
        }
    }

    public static class HttpRquestHelper
    {
        public class HttpResponseData
        {
            public string Data { get; set; }
        }

        public static void Get(string url, Action<HttpResponseData> success, Action<HttpResponseData> fail)
        {
            Send(url, "GET", null, success, fail);
        }

        public static void Delete(string url, Action<HttpResponseData> success, Action<HttpResponseData> fail, string body)
        {
            Send(url, "DELETE", body ?? string.Empty, success, fail);
        }

        private static void Send(string url, string method, string body, Action<HttpResponseData> success, Action<HttpResponseData> fail)
        {
            HttpResponseData response = new HttpResponseData();
            try
            {
                response.Data = HttpHelper.Request(url, method, body);
            }
            catch (Exception e)
            {
                response.Data = e.Message;
                fail?.Invoke(response);
                return;
            }
            success?.Invoke(response);
        }
    }

    public static class HttpDownloadHelper
    {
        /// <summary>
        /// The open presentation's resource folder.
        /// </summary>
        private static readonly string PresentationFolder = Path.Combine(Path.GetTempPath(), "DalviTraPresentation", "resources");

        /// <summary>
        /// Calls back with the local path and true, or with null and false when the download fails.
        /// </summary>
        public static void DownloadFileToPresentation(string url, Action<string, bool> callback)
        {
            string path = Path.Combine(PresentationFolder, Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(PresentationFolder);
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, path);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log(e);
                callback(null, false);
                return;
            }
            callback(path, true);
        }
    }
}
