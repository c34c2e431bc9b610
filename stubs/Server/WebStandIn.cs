// Stand-in for the vendor's web services, not the real service: answers from files in a data folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// Web services stand-in on http://127.0.0.1:PORT/: a request for https://HOST/PATH arrives as /HOST/PATH and is
    /// answered from DATA/HOST/PATH or from the files of the dynamic calls there. Every user-info, sign-in and
    /// licence call is refused.
    /// </summary>
    public sealed partial class WebStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _data;
        private readonly object _sync = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port">Port on 127.0.0.1</param>
        /// <param name="dataDirectory">Data folder: one subfolder per host</param>
        public WebStandIn(int port, string dataDirectory)
        {
            _data = Path.GetFullPath(dataDirectory).TrimEnd(Path.DirectorySeparatorChar);
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// Start serving
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <inheritdoc />
        public void Dispose() => _listener.Close();

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                try
                {
                    Route(context);
                }
                catch (StandInError e)
                {
                    SendError(context, e.Status, e.Code, e.Message);
                }
                catch (Exception e)
                {
                    SendError(context, 500, "InternalServerError", e.Message);
                }

                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
                context.Response.Abort();
            }
        }

        private void Route(HttpListenerContext context)
        {
            var request = context.Request;
            var segments = request.RawUrl.Split('?')[0]
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString)
                .ToArray();
            var first = segments.Length > 1 ? segments[1].ToLowerInvariant() : string.Empty;
            if (first == "userinfo" || first == "licenseserver")
            {
                SendError(context, 403, "Forbidden", "User information, sign-in and licences are not served here");
                return;
            }

            var host = segments.Length > 0 ? segments[0] : string.Empty;
            var route = request.HttpMethod.ToUpperInvariant() + " " + string.Join("/", segments.Skip(1)).ToLowerInvariant();
            Action<HttpListenerContext, string> call = route switch
            {
                "GET lanletroplatform/news" => GetNews,
                "POST lanletroplatform/news" => AddNews,
                "POST usersdata/upload" => Upload,
                "GET usersdata/fileinfos" => FileInfos,
                "GET usersdata/download" => Download,
                "GET usersdata/clear" => Clear,
                "POST statistic/addstatistic" => AddStatistic,
                "GET home/serverdate" => (c, h) => SendJson(c, DateTime.Now),
                _ when request.HttpMethod == "GET" => (c, h) => SendFile(c, Local(segments)),
                _ => throw new StandInError(404, "NotFound", $"No {request.HttpMethod} call at {request.Url.AbsolutePath}")
            };
            call(context, host);
        }

        private void SendFile(HttpListenerContext context, string path)
        {
            if (Directory.Exists(path))
            {
                Send(context, 200, "application/json", new byte[0]);
                return;
            }

            if (!File.Exists(path))
                throw new StandInError(404, "NotFound", $"No file at {context.Request.Url.AbsolutePath}");

            var contentType = Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".txt" => "text/plain",
                ".xml" => "application/xml",
                ".json" or "" => "application/json",
                _ => "application/octet-stream"
            };
            Send(context, 200, contentType, File.ReadAllBytes(path));
        }

        private void GetNews(HttpListenerContext context, string host)
        {
            if (!DateTime.TryParseExact(context.Request.QueryString["sinceDate"], "dd.MM.yyyy",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var since))
                throw new StandInError(400, "BadRequest", "sinceDate must be dd.MM.yyyy");

            JArray news;
            lock (_sync)
                news = ReadNews(host);
            SendJson(context, new JArray(news.Where(n => n.Value<DateTime>("EndDate").Date >= since)));
        }

        private void AddNews(HttpListenerContext context, string host)
        {
            var item = JObject.Parse(ReadText(context));
            long id;
            lock (_sync)
            {
                var news = ReadNews(host);
                id = news.Select(n => n.Value<long>("Id")).DefaultIfEmpty(0).Max() + 1;
                item["Id"] = id;
                news.Add(item);
                var path = Local(host, "lanletroplatform", "news.json");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, news.ToString(Formatting.Indented), new UTF8Encoding(false));
            }

            SendJson(context, id);
        }

        private JArray ReadNews(string host)
        {
            var path = Local(host, "lanletroplatform", "news.json");
            return File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
        }

        private void AddStatistic(HttpListenerContext context, string host)
        {
            var line = JToken.Parse(ReadText(context)).ToString(Formatting.None) + "\n";
            var path = Local(host, "statistic", "statistics.jsonl");
            lock (_sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, line, new UTF8Encoding(false));
            }

            Send(context, 200, "application/json", new byte[0]);
        }

        /// <summary>
        /// DATA joined with the given parts; a ".." part or a path leaving DATA is refused
        /// </summary>
        private string Local(params string[] parts)
        {
            var path = Path.GetFullPath(Path.Combine(new[] { _data }.Concat(parts).ToArray()));
            if (parts.Any(p => p.Trim() == "..") || (path != _data && !path.StartsWith(_data + Path.DirectorySeparatorChar)))
                throw new StandInError(400, "BadRequest", "The path leaves the data folder");
            return path;
        }

        private static string ReadText(HttpListenerContext context) => Encoding.UTF8.GetString(ReadBody(context));

        private static byte[] ReadBody(HttpListenerContext context)
        {
            using (var memory = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static void SendJson(HttpListenerContext context, object value) =>
            Send(context, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

        private static void SendError(HttpListenerContext context, int status, string code, string message)
        {
            var error = new { Error = new { Code = code, Message = message }, StatusCode = status };
            Send(context, status, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(error)));
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// An error answered as the ErrorModel JSON
        /// </summary>
        private sealed class StandInError : Exception
        {
            public StandInError(int status, string code, string message)
                : base(message)
            {
                Status = status;
                Code = code;
            }

            public int Status { get; }

            public string Code { get; }
        }
    }
}
