// Stand-in for the product's server host (not available here): started in-process on a 127.0.0.1 port over a
// folder, it serves the endpoint list with its version headers at admin/endpoints, the admin actions on each
// endpoint, the data server (data items in <folder>/Data) and the backup files (<folder>/Backups), and processes
// the backup and restore manifests in the Raven database of its "raven" endpoint.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sollavo.ServerHost.Client.Administration;

namespace ServerHostStandIn
{
    public class Host : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _url;
        readonly Dictionary<string, string> _addresses = new Dictionary<string, string>();
        readonly Dictionary<string, ServerInfo> _servers = new Dictionary<string, ServerInfo>();
        readonly BackupProcessor _backupProcessor;
        readonly DataServer _dataServer;

        // The Raven database is named after the folder: each host folder has its own database.
        public Host(int port, string folder)
        {
            _url = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(_url);
            _addresses["raven"] = _url + "raven/" + Path.GetFileName(folder.TrimEnd('/', '\\'));
            _addresses["WebServer"] = _url;
            DataFolder = Path.Combine(folder, "Data");
            _dataServer = new DataServer(DataFolder);
            _backupProcessor = new BackupProcessor(_addresses["raven"], _dataServer, Path.Combine(folder, "Backups"));
            Version = GetType().Assembly.GetName().Version;
            RequiredFeatures = new List<string>();
            StartupTime = TimeSpan.FromSeconds(1);
        }

        public string EndpointsUrl
        {
            get { return _url + "admin/endpoints"; }
        }

        public string RavenUrl
        {
            get { return _addresses["raven"]; }
        }

        public string DataFolder { get; private set; }

        public Version Version { get; set; }

        public IList<string> RequiredFeatures { get; private set; }

        // How long an endpoint takes to start after a "startasync" action.
        public TimeSpan StartupTime { get; set; }

        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
            foreach (var address in _addresses)
            {
                _servers[address.Key] = new ServerInfo { Id = address.Key, EndPoint = address.Value, Info = new Dictionary<string, string>(), State = ServerState.Started, ExpectedStartupTime = DateTimeOffset.UtcNow };
            }

            _servers["WebServer"].Info["DataEndpoint"] = _url + "data/";
            _listener.Start();
            _backupProcessor.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            _listener.Close();
            _backupProcessor.Dispose();
        }

        async Task Listen()
        {
            while (true)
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

                var handling = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/');
            var segments = path.Split('/');
            try
            {
                if (path == "admin/endpoints")
                {
                    Endpoints(context.Response);
                }
                else if (path.StartsWith("admin/endpoints/") && segments.Length == 4)
                {
                    Admin(context, segments[2], segments[3]);
                }
                else if (segments[0] == "data")
                {
                    _dataServer.Handle(context, path.Substring(4).TrimStart('/'));
                }
                else if (segments[0] == "backup")
                {
                    _backupProcessor.Handle(context, path.Substring(6).TrimStart('/'));
                }
                else
                {
                    Respond(context.Response, 404, string.Format("Nothing is served at '{0}'.", path));
                }
            }
            catch (Exception ex)
            {
                Respond(context.Response, 500, ex.Message);
            }
        }

        void Endpoints(HttpListenerResponse response)
        {
            string json;
            lock (_servers)
            {
                json = JsonConvert.SerializeObject(_servers);
            }

            response.Headers["sollavo-server-version"] = Version.ToString();
            response.Headers["sollavo-required-features"] = string.Join(";", RequiredFeatures);
            Respond(response, 200, json);
        }

        // A stopped endpoint has no address until it has started again.
        void Admin(HttpListenerContext context, string id, string action)
        {
            lock (_servers)
            {
                ServerInfo server;
                if (!_servers.TryGetValue(id, out server))
                {
                    Respond(context.Response, 404, string.Format("There is no endpoint '{0}'.", id));
                    return;
                }

                switch (action)
                {
                    case "stop":
                        server.State = ServerState.Stopped;
                        server.EndPoint = null;
                        break;
                    case "startasync":
                        if (server.State == ServerState.Stopped)
                        {
                            server.State = ServerState.Starting;
                            server.ExpectedStartupTime = DateTimeOffset.UtcNow + StartupTime;
                            Task.Delay(StartupTime).ContinueWith(t => Started(server));
                        }

                        break;
                    case "config":
                        foreach (var pair in Encoding.UTF8.GetString(ReadAll(context.Request.InputStream)).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
                        {
                            server.Info[WebUtility.UrlDecode(pair[0])] = WebUtility.UrlDecode(pair[1]);
                        }

                        break;
                    default:
                        Respond(context.Response, 400, string.Format("Endpoint '{0}' has no action '{1}'.", id, action));
                        return;
                }
            }

            Respond(context.Response, 200, string.Empty);
        }

        void Started(ServerInfo server)
        {
            lock (_servers)
            {
                if (server.State == ServerState.Starting)
                {
                    server.State = ServerState.Started;
                    server.EndPoint = _addresses[server.Id];
                }
            }
        }

        internal static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        internal static void Respond(HttpListenerResponse response, int status, string text)
        {
            Respond(response, status, Encoding.UTF8.GetBytes(text));
        }

        internal static void Respond(HttpListenerResponse response, int status, byte[] body)
        {
            response.StatusCode = status;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
