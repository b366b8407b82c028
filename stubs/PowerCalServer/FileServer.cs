// Stand-in for the Chipmaster download server and the PowerCal web API, serving the files of one folder:
//   GET /downloader.php?query=download_frg&calid=NAME...            "size: N" then NAME zipped as one entry;
//                                                                   "No matching files found" when it is missing
//   GET /downloader.php?query=rev_template_download_cmd&param=NAME.tpl -ev:E -fv:V -i:...
//                                                                   "OK" when V is the server's version, else
//                                                                   "size: N" then the file; "not found"
//   GET /api/files/DownloadOriFile/NAME                             the file; 404 when missing
//   GET /api/files/GetLatestTemplateFile/NAME.tpl?v=V               the file; 304 when V is the server's version
// The server's version of a template is the text of NAME.tpl.version beside it (none: always sent). The web
// API asks for a bearer token (401 without one) and does not check it. A downloader query without its
// parameter, or an unknown one, is answered "ERROR".
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace PowerCalServer
{
    public sealed class FileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Task _loop;

        public FileServer(string folder, int port)
        {
            Folder = Path.GetFullPath(folder);
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
        }

        public string Folder { get; }

        public string BaseUrl { get; }

        public void Start()
        {
            _listener.Start();
            _loop = Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                if (path.EndsWith("/downloader.php"))
                {
                    Downloader(context.Request, response);
                }
                else if (path.StartsWith("/api/files/"))
                {
                    WebApi(context.Request, response, Uri.UnescapeDataString(path.Substring("/api/files/".Length)));
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Write(response, Encoding.UTF8.GetBytes(e.Message));
            }

            response.Close();
        }

        private void Downloader(HttpListenerRequest request, HttpListenerResponse response)
        {
            var query = request.QueryString["query"];
            if (query == "download_frg" && !string.IsNullOrEmpty(request.QueryString["calid"]))
            {
                var name = request.QueryString["calid"];
                var file = Find(name);
                if (file == null)
                {
                    Write(response, Encoding.ASCII.GetBytes("No matching files found\n"));
                    return;
                }

                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                using (var content = File.OpenRead(file))
                {
                    content.CopyTo(entry);
                }

                WriteSized(response, zip.ToArray());
            }
            else if (query == "rev_template_download_cmd" && !string.IsNullOrEmpty(request.QueryString["param"]))
            {
                // NAME.tpl -ev:E -fv:V -i:
                var words = request.QueryString["param"].Split(' ');
                var version = words.FirstOrDefault(w => w.StartsWith("-fv:"))?.Substring(4);
                var file = Find(words[0]);
                if (file == null)
                {
                    Write(response, Encoding.ASCII.GetBytes(words[0] + " not found\n"));
                }
                else if (IsCurrent(file, version))
                {
                    Write(response, Encoding.ASCII.GetBytes("OK\n"));
                }
                else
                {
                    WriteSized(response, File.ReadAllBytes(file));
                }
            }
            else
            {
                Write(response, Encoding.ASCII.GetBytes("ERROR: unknown query or missing parameter\n"));
            }
        }

        private void WebApi(HttpListenerRequest request, HttpListenerResponse response, string route)
        {
            var authorization = request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith("Bearer ") || authorization.Length <= "Bearer ".Length)
            {
                response.StatusCode = 401;
                return;
            }

            var slash = route.IndexOf('/');
            var action = slash < 0 ? route : route.Substring(0, slash);
            var file = slash < 0 ? null : Find(route.Substring(slash + 1));
            if (action != "DownloadOriFile" && action != "GetLatestTemplateFile")
            {
                response.StatusCode = 404;
            }
            else if (file == null)
            {
                response.StatusCode = 404;
            }
            else if (action == "GetLatestTemplateFile" && IsCurrent(file, request.QueryString["v"]))
            {
                response.StatusCode = 304;
            }
            else
            {
                response.ContentType = "application/octet-stream";
                Write(response, File.ReadAllBytes(file));
            }
        }

        /// <summary>The file of that name in the folder, or null.</summary>
        private string Find(string name)
        {
            if (string.IsNullOrEmpty(name) || name != Path.GetFileName(name))
            {
                return null;
            }

            var file = Path.Combine(Folder, name);
            return File.Exists(file) ? file : null;
        }

        private static bool IsCurrent(string file, string version)
        {
            var versionFile = file + ".version";
            return version != null && File.Exists(versionFile) && File.ReadAllText(versionFile).Trim() == version;
        }

        private static void WriteSized(HttpListenerResponse response, byte[] payload)
        {
            var header = Encoding.ASCII.GetBytes("size:" + payload.Length + "\n");
            Write(response, header.Concat(payload).ToArray());
        }

        private static void Write(HttpListenerResponse response, byte[] body)
        {
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
                _loop?.Wait(TimeSpan.FromSeconds(5));
            }

            _listener.Close();
        }
    }
}
