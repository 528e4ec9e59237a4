// A stand-in for the defunct Windows Phone marketplace catalog server (catalog.zune.net), written for
// this project: it serves a catalog computed from a folder of .xap files, read once at start-up.
// Beside name.xap the folder may hold name.reviews.txt (one review a line: rating 0-10, author and
// text, split by tabs) and the screenshots name.1.png, name.2.png, ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using EzMarket.WP7Tools.XapTools;

namespace EzMarket.Stubs.Marketplace
{
    public class CatalogServer
    {
        private static readonly XNamespace Atom = XapProperties.Atom;
        private static readonly XNamespace Catalog = XapProperties.Catalog;

        private class App
        {
            public XapProperties Properties;
            public string Path;
            public DateTime Updated;
            public long Size;
            public bool HasIcon;
            public int Downloads;
            public List<Review> Reviews;
            public DateTime ReviewsUpdated;
            /// <summary>
            /// Each screenshot's image id and file, in order.
            /// </summary>
            public List<KeyValuePair<string, string>> Screenshots;
        }

        private class Review
        {
            public int Rating;
            public string Author;
            public string Text;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<App> _apps = new List<App>();

        public CatalogServer(string prefix, string folder)
        {
            _listener.Prefixes.Add(prefix);
            foreach (string path in Directory.GetFiles(folder, "*.xap").OrderBy(p => p, StringComparer.Ordinal))
            {
                try
                {
                    XapProperties properties = XapProperties.FromXapFile(path);
                    var file = new FileInfo(path);
                    var reviews = new FileInfo(System.IO.Path.ChangeExtension(path, ".reviews.txt"));
                    var app = new App
                    {
                        Properties = properties,
                        Path = path,
                        Updated = file.LastWriteTimeUtc,
                        Size = file.Length,
                        HasIcon = XapProperties.ReadFile(path, properties.IconPath) != null,
                        Reviews = reviews.Exists ? ReadReviews(reviews.FullName) : new List<Review>(),
                        ReviewsUpdated = reviews.LastWriteTimeUtc,
                        Screenshots = new List<KeyValuePair<string, string>>(),
                    };
                    string screenshot;
                    for (int i = 1; File.Exists(screenshot = System.IO.Path.ChangeExtension(path, "." + i + ".png")); i++)
                    {
                        app.Screenshots.Add(new KeyValuePair<string, string>(Guid.NewGuid().ToString(), screenshot));
                    }
                    _apps.Add(app);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Skipped " + path + ": " + e.Message);
                }
            }
        }

        public int AppCount => _apps.Count;

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                if (!Serve(context.Request, response)) response.StatusCode = 404;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(context.Request.RawUrl + ": " + e.Message);
                try { response.StatusCode = 500; } catch (Exception) { }
            }
            try { response.Close(); } catch (Exception) { }
        }

        /// <summary>
        /// Answers one request; false when there is nothing at that address.
        /// </summary>
        private bool Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod != "GET") return false;
            string[] segments = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            List<KeyValuePair<string, string>> query = ParseQuery(request.Url.Query);
            string store = query.Where(p => p.Key == "store" && p.Value != "").Select(p => p.Value).FirstOrDefault() ?? "Zest";

            if (segments.Length == 2 && segments[0] == "download" && segments[1].EndsWith(".xap", StringComparison.OrdinalIgnoreCase))
            {
                App app = FindApp(segments[1].Substring(0, segments[1].Length - 4));
                if (app == null) return false;
                using (var file = File.OpenRead(app.Path))
                {
                    response.ContentType = "application/x-silverlight-app";
                    response.ContentLength64 = file.Length;
                    file.CopyTo(response.OutputStream);
                }
                Interlocked.Increment(ref app.Downloads);
                return true;
            }
            if (segments.Length < 3 || segments[0] != "v3.2") return false;

            if (segments.Length == 3 && segments[2] == "apps")
            {
                string keyword = query.Where(p => p.Key == "q").Select(p => p.Value.Trim()).FirstOrDefault() ?? "";
                var feed = new XElement(Atom + "feed", Namespaces(),
                    _apps.Where(a => keyword != "" && (a.Properties.AppName ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(a => Entry(a, store)));
                WriteXml(response, feed);
                return true;
            }
            if (segments.Length == 4 && segments[2] == "image")
            {
                App app = FindApp(segments[3]);
                byte[] icon = app == null || !app.HasIcon ? null : XapProperties.ReadFile(app.Path, app.Properties.IconPath);
                string screenshot = _apps.SelectMany(a => a.Screenshots)
                    .Where(s => s.Key == XapProperties.NormalizeGuid(segments[3])).Select(s => s.Value).FirstOrDefault();
                if (screenshot != null) icon = File.ReadAllBytes(screenshot);
                if (icon == null) return false;
                response.ContentType = "image/png";
                response.ContentLength64 = icon.Length;
                response.OutputStream.Write(icon, 0, icon.Length);
                return true;
            }
            App item = segments[2] == "apps" ? FindApp(segments[3]) : null;
            if (item == null) return false;
            if (segments.Length == 4)
            {
                XElement entry = Entry(item, store);
                entry.Add(Namespaces(),
                    new XElement(Atom + "content", new XAttribute("type", "html"), item.Properties.Description ?? ""),
                    new XElement(Catalog + "screenshots", item.Screenshots.Select(s =>
                        new XElement(Catalog + "screenshot", new XElement(Catalog + "id", "urn:uuid:" + s.Key)))),
                    new XElement(Catalog + "url", "http://" + (request.Headers["Host"] ?? request.Url.Authority) + "/download/" + item.Properties.ProductID + ".xap"));
                WriteXml(response, entry);
                return true;
            }
            if (segments.Length == 5 && segments[4] == "reviews")
            {
                string updated = item.ReviewsUpdated.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                WriteXml(response, new XElement(Atom + "feed", Namespaces(), item.Reviews.Select(r => new XElement(Atom + "entry",
                    new XElement(Atom + "updated", updated),
                    new XElement(Atom + "author", new XElement(Atom + "name", r.Author)),
                    new XElement(Atom + "content", new XAttribute("type", "text"), r.Text),
                    new XElement(Catalog + "userRating", r.Rating)))));
                return true;
            }
            return false;
        }

        private App FindApp(string guid)
        {
            string id = XapProperties.NormalizeGuid(guid);
            return _apps.FirstOrDefault(a => string.Equals(a.Properties.ProductID, id, StringComparison.OrdinalIgnoreCase));
        }

        private static object[] Namespaces()
        {
            return new object[] { new XAttribute(XNamespace.Xmlns + "a", Atom), new XAttribute("xmlns", Catalog) };
        }

        /// <summary>
        /// An entry of a search feed; the item document adds its content, screenshots and url.
        /// </summary>
        private static XElement Entry(App app, string store)
        {
            XapProperties p = app.Properties;
            return new XElement(Atom + "entry",
                new XElement(Atom + "id", "urn:uuid:" + p.ProductID),
                new XElement(Atom + "title", new XAttribute("type", "text"), p.AppName ?? ""),
                new XElement(Atom + "updated", app.Updated.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)),
                new XElement(Catalog + "version", p.Version ?? ""),
                new XElement(Catalog + "averageUserRating", app.Reviews.Count == 0 ? "0"
                    : app.Reviews.Average(r => r.Rating).ToString(CultureInfo.InvariantCulture)),
                new XElement(Catalog + "userRatingCount", app.Reviews.Count),
                new XElement(Catalog + "downloadCount", Thread.VolatileRead(ref app.Downloads)),
                new XElement(Catalog + "installSize", app.Size),
                new XElement(Catalog + "store", store),
                app.HasIcon ? new XElement(Catalog + "image", new XElement(Catalog + "id", "urn:uuid:" + p.ProductID)) : null,
                new XElement(Catalog + "publisher", new XElement(Catalog + "name", p.Developer ?? "")),
                new XElement(Catalog + "categories", new XElement(Catalog + "category",
                    new XElement(Catalog + "id", "windowsphone." + p.Category),
                    new XElement(Catalog + "title", p.Category))));
        }

        /// <summary>
        /// The reviews of a name.reviews.txt; a line that is not rating, author and text is skipped.
        /// </summary>
        private static List<Review> ReadReviews(string path)
        {
            var reviews = new List<Review>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(new[] { '\t' }, 3);
                int rating;
                if (parts.Length == 3 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out rating))
                    reviews.Add(new Review { Rating = rating, Author = parts[1], Text = parts[2] });
                else if (line.Trim() != "")
                    Console.Error.WriteLine("Skipped a review of " + path + ": " + line);
            }
            return reviews;
        }

        private static void WriteXml(HttpListenerResponse response, XElement root)
        {
            var buffer = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                new XDocument(root).Save(writer);
            }
            response.ContentType = "application/atom+xml";
            response.ContentLength64 = buffer.Length;
            buffer.WriteTo(response.OutputStream);
        }

        /// <summary>
        /// The query's pairs in order, decoded; a name may come more than once (store=A&amp;store=B).
        /// </summary>
        private static List<KeyValuePair<string, string>> ParseQuery(string query)
        {
            return query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(pair =>
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                return new KeyValuePair<string, string>(Decode(name), Decode(value));
            }).ToList();
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
