// Stands in for the mLab Data API (MongoDB over HTTP): a small working server on 127.0.0.1, documents kept in memory and saved to a JSON file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MLab.StandIn
{
    public class MLabServer
    {
        private const string NotFound = "{ \"message\" : \"Document not found\"}";
        private const string BadKey = "{ \"message\" : \"Please provide a valid API key.\"}";

        private readonly string dataFile;
        private readonly string apiKey;
        private readonly object gate = new object();
        private Dictionary<string, OrderedDictionary<string, JObject>> collections;
        private HttpListener listener;

        public string BaseUrl { get; private set; }

        // False: the server stops listening, as a back end that can't be reached.
        public bool Reachable
        {
            get { return listener.IsListening; }
            set
            {
                if (value == listener.IsListening)
                    return;
                if (!value)
                {
                    listener.Stop();
                    return;
                }
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }
        }

        public MLabServer(string dataFile, string apiKey)
        {
            this.dataFile = dataFile;
            this.apiKey = apiKey;
        }

        public void Start()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataFile)));
            collections = File.Exists(dataFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, OrderedDictionary<string, JObject>>>(File.ReadAllText(dataFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                : new Dictionary<string, OrderedDictionary<string, JObject>>();

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = "http://127.0.0.1:" + port + "/api/1/databases/";
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status;
                string body;
                try
                {
                    lock (gate)
                    {
                        status = Answer(ctx.Request, out body);
                    }
                }
                catch (Exception e)
                {
                    status = 400;
                    body = JsonConvert.SerializeObject(new { message = e.Message });
                }

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                try
                {
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/json;charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                    // the server was stopped, or the client went away, while answering
                }
            }
        }

        // Path: /api/1/databases/<db>/collections/<collection>[/<id>]
        private int Answer(HttpListenerRequest request, out string body)
        {
            NameValueCollection query = request.QueryString;
            if (query["apiKey"] != apiKey)
            {
                body = BadKey;
                return 401;
            }

            string[] path = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            // The database segment is never read, so every database name reaches the same
            // collections.
            if (path.Length < 6 || path.Length > 7 || path[4] != "collections")
            {
                body = "{ \"message\" : \"Not found\"}";
                return 404;
            }

            if (!collections.TryGetValue(path[5], out OrderedDictionary<string, JObject> docs))
            {
                docs = new OrderedDictionary<string, JObject>();
                collections[path[5]] = docs;
            }
            string id = path.Length == 7 ? path[6] : null;
            JObject doc = null;
            if (id != null)
                docs.TryGetValue(id, out doc);

            switch (request.HttpMethod)
            {
                case "GET":
                    if (id != null)
                    {
                        body = doc == null ? NotFound : doc.ToString(Formatting.None);
                        return doc == null ? 404 : 200;
                    }
                    List<JObject> found = Find(docs.Values, query);
                    // mLab's fo option is ignored, so a GET on a collection always returns a list,
                    // or with c=true its count.
                    body = query["c"] == "true" ? found.Count.ToString() : new JArray(Page(found, query)).ToString(Formatting.None);
                    return 200;

                case "PUT":
                    JObject change = (JObject)Parse(ReadBody(request));
                    if (doc == null && query["u"] != "true" && change["$set"] != null) // a whole document put by its _id is created, as mLab does
                    {
                        body = NotFound;
                        return 404;
                    }
                    // $set is the only update operator applied; a body with another, such as $inc
                    // or $unset, is stored as the whole document.
                    if (change["$set"] is JObject set)
                    {
                        doc = doc ?? new JObject(new JProperty("_id", id));
                        foreach (JProperty field in set.Properties())
                            doc[field.Name] = field.Value;
                    }
                    else
                    {
                        doc = change;
                        doc["_id"] = id;
                    }
                    return Store(docs, id, doc, out body);

                case "POST":
                    doc = (JObject)Parse(ReadBody(request));
                    if (doc["_id"] == null)
                        doc["_id"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
                    return Store(docs, (string)doc["_id"], doc, out body);

                case "DELETE":
                    if (doc == null)
                    {
                        body = NotFound;
                        return 404;
                    }
                    docs.Remove(id);
                    Save();
                    body = doc.ToString(Formatting.None);
                    return 200;
            }

            body = "{ \"message\" : \"Method not allowed\"}";
            return 405;
        }

        private int Store(OrderedDictionary<string, JObject> docs, string id, JObject doc, out string body)
        {
            docs[id] = doc;
            Save();
            body = doc.ToString(Formatting.None);
            return 200;
        }

        private static List<JObject> Find(IEnumerable<JObject> docs, NameValueCollection query)
        {
            if (query["q"] != null)
            {
                JObject q = (JObject)Parse(query["q"]);
                // A match needs each field of q to compare equal: Mongo's operators such as $gt or
                // $in, dotted paths into nested fields and matching one element of an array field
                // don't work here.
                docs = docs.Where(d => q.Properties().All(p => Compare(d[p.Name], p.Value) == 0));
            }
            if (query["s"] != null)
            {
                JObject s = (JObject)Parse(query["s"]);
                docs = docs.OrderBy(d => d, Comparer<JObject>.Create((x, y) =>
                    s.Properties().Select(p => (int)p.Value * Compare(x[p.Name], y[p.Name])).FirstOrDefault(r => r != 0)));
            }
            return docs.ToList();
        }

        // sk skips, l limits (0 = no limit, 1000 when absent, as mLab), f projects (any 1: only those and _id; else drops the 0 fields).
        private static IEnumerable<JObject> Page(List<JObject> docs, NameValueCollection query)
        {
            int limit = query["l"] == null ? 1000 : int.Parse(query["l"]);
            IEnumerable<JObject> page = docs.Skip(query["sk"] == null ? 0 : int.Parse(query["sk"]));
            if (limit > 0)
                page = page.Take(limit);
            if (query["f"] == null)
                return page;

            JObject f = (JObject)Parse(query["f"]);
            bool including = f.Properties().Any(p => (int)p.Value != 0);
            return page.Select(d => new JObject(d.Properties().Where(p =>
                f[p.Name] != null ? (int)f[p.Name] != 0 : p.Name == "_id" || !including)));
        }

        // Mongo's order of types: null/missing, numbers, strings, objects, arrays, booleans.
        private static int Compare(JToken a, JToken b)
        {
            int rankA = Rank(a), rankB = Rank(b);
            if (rankA != rankB)
                return rankA.CompareTo(rankB);
            if (rankA == 0)
                return 0;
            if (rankA == 1)
                return ((double)a).CompareTo((double)b);
            if (rankA == 2)
                return string.CompareOrdinal((string)a, (string)b);
            // Objects and arrays are ordered by their compact JSON text, not field by field or
            // element by element as in Mongo, and every type beyond null, number, string, object
            // and array shares the last rank with booleans.
            return string.CompareOrdinal(a.ToString(Formatting.None), b.ToString(Formatting.None));
        }

        private static int Rank(JToken t)
        {
            switch (t == null ? JTokenType.Null : t.Type)
            {
                case JTokenType.Null:
                    return 0;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return 1;
                case JTokenType.String:
                    return 2;
                case JTokenType.Object:
                    return 3;
                case JTokenType.Array:
                    return 4;
                default:
                    return 5;
            }
        }

        private static JToken Parse(string json)
        {
            return JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private void Save()
        {
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(collections, Formatting.Indented));
        }
    }
}
