// Replacement of the NetPad web service, which can't be had here. It serves the plug-in's
// requests on loopback from NetPadServiceData.json, which ships beside it, and keeps changes in
// memory for as long as it runs.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace NetPadServiceStub
{
    public class NetPadService : IDisposable
    {
        /// <summary>
        /// A blank 1x1 PNG, the thumbnail of every board.
        /// </summary>
        private static readonly byte[] placeholder = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

        private readonly HttpListener listener = new HttpListener();
        private readonly JObject categoryRoot;
        private readonly List<JObject> boards;
        /// <summary>
        /// Every code handed out, with the user it is bound to.
        /// </summary>
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>();

        /// <summary>
        /// The service's address, with a trailing slash.
        /// </summary>
        public string Address { get; }

        public NetPadService()
        {
            using (Stream stream = typeof(NetPadService).Assembly.GetManifestResourceStream("NetPadServiceData.json"))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                JObject data = JObject.Parse(reader.ReadToEnd());
                categoryRoot = (JObject)data["categories"];
                boards = data["boards"].Children<JObject>().ToList();
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                HttpListenerResponse response = context.Response;
                byte[] body;
                try
                {
                    body = Answer(context.Request, response);
                }
                catch (Exception e)
                {
                    response.StatusCode = 400;
                    body = Encoding.UTF8.GetBytes(e.Message);
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }

        private byte[] Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            NameValueCollection query = request.QueryString;
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            response.ContentType = "application/json; charset=utf-8";
            if (route == "GET /netpad/thumb")
            {
                response.ContentType = "image/png";
                return placeholder;
            }
            string text;
            if (route == "GET /netpad/code")
            {
                string userId = query["user_id"];
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(query["access_token"]))
                {
                    throw new ArgumentException("未登录");
                }
                text = Guid.NewGuid().ToString("N");
                codes[text] = userId;
                response.ContentType = "text/plain; charset=utf-8";
            }
            else if (!codes.TryGetValue(query["code"] ?? string.Empty, out string user))
            {
                text = Reply("错误code");
            }
            else
            {
                switch (route)
                {
                    case "GET /netpad/categories":
                        text = Reply(new JArray(categoryRoot));
                        break;
                    case "GET /netpad/boards":
                        text = Page(boards.Where(b => (string)b["category_id"] == query["category_id"]), query);
                        break;
                    case "GET /netpad/my":
                        text = Page(boards.Where(b => (string)b["user_id"] == user), query);
                        break;
                    case "DELETE /netpad/boards":
                        string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                        text = Reply(Delete(HttpUtility.ParseQueryString(form)["id"], user));
                        break;
                    case "GET /netpad/board":
                        text = BoardPage(query["id"]);
                        response.ContentType = "text/html; charset=utf-8";
                        break;
                    default:
                        text = null;
                        break;
                }
            }
            if (text == null)
            {
                response.StatusCode = 404;
                text = "not found";
            }
            return Encoding.UTF8.GetBytes(text);
        }

        private static string Reply(JToken content)
        {
            return new JObject { ["response"] = new JObject { ["content"] = content } }.ToString(Formatting.None);
        }

        /// <summary>
        /// One page of the boards found, each with its thumbnail's address, and the number of the last page.
        /// </summary>
        private string Page(IEnumerable<JObject> found, NameValueCollection query)
        {
            List<JObject> list = found.ToList();
            int size = int.Parse(query["page_size"]);
            int page = int.Parse(query["page"]);
            JArray data = new JArray();
            foreach (JObject board in list.Skip((page - 1) * size).Take(size))
            {
                JObject item = (JObject)board.DeepClone();
                item["thumbnail_url"] = Address + "netpad/thumb?id=" + board["id"];
                data.Add(item);
            }
            int lastPage = Math.Max(1, (list.Count + size - 1) / size);
            return Reply(new JObject { ["data"] = data, ["last_page"] = lastPage });
        }

        /// <summary>
        /// Only the user's own board can be deleted.
        /// </summary>
        private string Delete(string id, string user)
        {
            JObject board = boards.FirstOrDefault(b => (string)b["id"] == id && (string)b["user_id"] == user);
            if (board == null)
            {
                return "失败";
            }
            boards.Remove(board);
            return "成功";
        }

        /// <summary>
        /// The board's page; an empty id opens a new board.
        /// </summary>
        private string BoardPage(string id)
        {
            JObject board = string.IsNullOrEmpty(id)
                ? new JObject { ["heading"] = "新建画板", ["summary"] = string.Empty }
                : boards.FirstOrDefault(b => (string)b["id"] == id);
            if (board == null)
            {
                return null;
            }
            string heading = WebUtility.HtmlEncode((string)board["heading"]);
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + heading + "</title></head><body><h1>"
                + heading + "</h1><p>" + WebUtility.HtmlEncode((string)board["summary"]) + "</p></body></html>";
        }
    }
}
