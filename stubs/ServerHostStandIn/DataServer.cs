// Stand-in for the product's server host (not available here): its data server. A data item <collection>/<key> is
// the file <folder>/<collection>/<key>; each version saved of a versioned item is kept as <file>.versions/<n>.
// The ETag is the quoted hash of the bytes, recorded when the server writes the file.
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Sollavo.Core.Data.Accessor;

namespace ServerHostStandIn
{
    class DataServer
    {
        const string Versions = ".versions";
        readonly string _folder;
        readonly ConcurrentDictionary<string, string> _eTags = new ConcurrentDictionary<string, string>();

        public DataServer(string folder)
        {
            _folder = folder;
        }

        public void Handle(HttpListenerContext context, string id)
        {
            var request = context.Request;
            var response = context.Response;
            if (!Directory.Exists(_folder))
            {
                response.Headers["Sollavo-ServerStatus"] = "DataMissing";
                Host.Respond(response, 500, string.Format("The data folder '{0}' is missing.", _folder));
                return;
            }

            if (id.Length == 0)
            {
                Host.Respond(response, 200, JsonConvert.SerializeObject(List(request.QueryString["prefix"] ?? string.Empty)));
                return;
            }

            var file = Path.Combine(_folder, id);
            switch (request.HttpMethod)
            {
                case "PUT":
                    var bytes = Host.ReadAll(request.InputStream);
                    if (request.QueryString["useversioning"] != "false")
                    {
                        Directory.CreateDirectory(file + Versions);
                        File.WriteAllBytes(Path.Combine(file + Versions, (Directory.GetFiles(file + Versions).Length + 1).ToString()), bytes);
                    }

                    response.Headers["ETag"] = Write(id, bytes);
                    Host.Respond(response, 200, new byte[0]);
                    break;
                case "GET":
                    var version = request.QueryString["version"];
                    var path = version == null ? file : Path.Combine(file + Versions, version);
                    if (!File.Exists(path))
                    {
                        Host.Respond(response, 404, string.Format("There is no data item '{0}'.", id));
                        return;
                    }

                    var data = File.ReadAllBytes(path);
                    string eTag;
                    if (version != null || !_eTags.TryGetValue(file, out eTag))
                    {
                        eTag = ETag(data);
                    }

                    var notModified = request.Headers["ETag"] == eTag;
                    response.Headers["ETag"] = eTag;
                    Host.Respond(response, notModified ? 304 : 200, notModified ? new byte[0] : data);
                    break;
                case "DELETE":
                    if (!File.Exists(file))
                    {
                        Host.Respond(response, 404, string.Format("There is no data item '{0}'.", id));
                        return;
                    }

                    File.Delete(file);
                    if (Directory.Exists(file + Versions))
                    {
                        Directory.Delete(file + Versions, true);
                    }

                    _eTags.TryRemove(file, out _);
                    Host.Respond(response, 200, string.Empty);
                    break;
                default:
                    Host.Respond(response, 405, string.Format("The data server does not answer {0}.", request.HttpMethod));
                    break;
            }
        }

        public byte[] Read(string id)
        {
            return File.ReadAllBytes(Path.Combine(_folder, id));
        }

        public string Write(string id, byte[] bytes)
        {
            var file = Path.Combine(_folder, id);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
            return _eTags[file] = ETag(bytes);
        }

        static string ETag(byte[] bytes)
        {
            return "\"" + HashGenerator.GetHash(bytes) + "\"";
        }

        DataSummary[] List(string prefix)
        {
            return Directory.GetFiles(_folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(_folder.Length + 1).Replace('\\', '/'))
                .Where(id => !id.Contains(Versions + "/") && id.StartsWith(prefix))
                .Select(id => new DataSummary { Id = id })
                .ToArray();
        }
    }
}
