// Stand-in for the Flickr REST service, which can't be reached from here: a small HTTP server on 127.0.0.1
// that answers flickr.photos.search from the catalogue it ships, and serves the catalogue's images.
// Start: mono FlickrServer.exe PORT
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FlickrServer
{
    public class FlickrService
    {
        readonly JArray catalogue;
        readonly string folder;
        readonly TextWriter log;
        readonly HttpListener listener = new HttpListener();
        public readonly string BaseUrl;

        public FlickrService(int port, TextWriter log)
        {
            folder = AppDomain.CurrentDomain.BaseDirectory;
            catalogue = JArray.Parse(File.ReadAllText(Path.Combine(folder, "catalogue.json")));
            this.log = log;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
        }

        public static void Main(string[] args)
        {
            var service = new FlickrService(int.Parse(args[0]), Console.Out);
            service.Start();
            Console.WriteLine("Flickr stand-in at " + service.BaseUrl + "services/rest/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Close(); }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            lock (log) log.WriteLine("GET " + request.Url.PathAndQuery);
            byte[] body;
            string path = request.Url.AbsolutePath;
            // Removing "_t." makes a thumbnail URL serve the same full-size file as url_m, whereas
            // the real service serves a smaller image for the _t size.
            string image = Path.Combine(folder, "images", Path.GetFileName(path).Replace("_t.", "."));
            if (path.StartsWith("/services/rest"))
            {
                // The answer is always bare JSON, and api_key is never looked at. The real service
                // answers in XML unless format=json is asked for, and wraps JSON in a
                // jsonFlickrApi callback unless nojsoncallback=1. It also refuses calls without a
                // valid key.
                body = Encoding.UTF8.GetBytes(Rest(request.QueryString).ToString());
                response.ContentType = "application/json";
            }
            else if (path.StartsWith("/images/") && File.Exists(image))
            {
                body = File.ReadAllBytes(image);
                response.ContentType = "image/jpeg";
            }
            else
            {
                response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("not found");
            }
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        JObject Rest(NameValueCollection query)
        {
            if (query["method"] != "flickr.photos.search")
                return new JObject { ["stat"] = "fail", ["code"] = 112, ["message"] = "Method \"" + query["method"] + "\" not found" };
            return Search(query);
        }

        /// <summary>The photos that meet every condition of the query, newest upload first, one page of them.</summary>
        public JObject Search(NameValueCollection query)
        {
            var photos = catalogue.Children<JObject>().Where(p => Matches(p, query))
                .OrderByDescending(p => (long)p["dateupload"]).ToList();
            int perPage = Math.Min(500, Number(query["per_page"], 100));
            int page = Math.Max(1, Number(query["page"], 1));
            var extras = (query["extras"] ?? "").Split(',');
            var list = new JArray(photos.Skip((page - 1) * perPage).Take(perPage).Select(p => Photo(p, extras)));
            return new JObject
            {
                ["photos"] = new JObject
                {
                    ["page"] = page,
                    ["pages"] = (photos.Count + perPage - 1) / perPage,
                    ["perpage"] = perPage,
                    ["total"] = photos.Count,
                    ["photo"] = list,
                },
                ["stat"] = "ok",
            };
        }

        static int Number(string text, int fallback)
        {
            int value;
            return int.TryParse(text, out value) && value > 0 ? value : fallback;
        }

        static bool Matches(JObject photo, NameValueCollection query)
        {
            string text = query["text"], tags = query["tags"], user = query["user_id"];
            var photoTags = ((string)photo["tags"]).Split(' ');
            if (!string.IsNullOrEmpty(text) && !new[] { "title", "description", "tags" }
                .Any(f => ((string)photo[f]).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)) return false;
            if (!string.IsNullOrEmpty(tags) && !tags.Split(',').Any(t => photoTags.Contains(t.Trim().ToLowerInvariant()))) return false;
            if (user != null && user != (string)photo["owner"]) return false;
            long uploaded = (long)photo["dateupload"];
            if (query["min_upload_date"] != null && uploaded < Seconds(query["min_upload_date"])) return false;
            if (query["max_upload_date"] != null && uploaded > Seconds(query["max_upload_date"])) return false;
            bool geo = photo["latitude"] != null;
            if (query["has_geo"] == "1" && !geo) return false;
            if (query["lat"] != null && query["lon"] != null)
            {
                // Flickr's default radius is 5, in kilometres unless the units say miles.
                double radius = query["radius"] != null ? double.Parse(query["radius"], CultureInfo.InvariantCulture) : 5;
                // Any radius is taken here. The real service accepts only a radius above zero and
                // below 32 km (20 miles).
                double earth = query["radius_units"] == "mi" ? 3958.8 : 6371.0;
                if (!geo || Distance(double.Parse(query["lat"], CultureInfo.InvariantCulture), double.Parse(query["lon"], CultureInfo.InvariantCulture),
                    (double)photo["latitude"], (double)photo["longitude"], earth) > radius) return false;
            }
            return true;
        }

        /// <summary>A date as Flickr takes it: seconds since 1970, or a date such as 2020-05-02.</summary>
        static long Seconds(string date)
        {
            long seconds;
            if (long.TryParse(date, out seconds)) return seconds;
            var when = DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            return (long)(when - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>Great-circle distance (haversine) on a sphere of the given radius.</summary>
        static double Distance(double lat1, double lon1, double lat2, double lon2, double earth)
        {
            Func<double, double> rad = d => d * Math.PI / 180;
            double a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            return 2 * earth * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>A photo's own fields and the extras asked for.</summary>
        JObject Photo(JObject p, string[] extras)
        {
            var photo = new JObject { ["id"] = p["id"], ["owner"] = p["owner"], ["title"] = p["title"], ["ispublic"] = 1 };
            foreach (var extra in extras)
            {
                switch (extra)
                {
                    // Only latitude and longitude are added here; the real geo extra also carries
                    // accuracy and place fields.
                    case "geo":
                        photo["latitude"] = p["latitude"] ?? 0;
                        photo["longitude"] = p["longitude"] ?? 0;
                        break;
                    case "url_m": photo["url_m"] = BaseUrl + "images/" + p["id"] + ".jpg"; break;
                    case "url_t": photo["url_t"] = BaseUrl + "images/" + p["id"] + "_t.jpg"; break;
                    case "description": photo["description"] = new JObject { ["_content"] = p["description"] }; break;
                    case "license": photo["license"] = "0"; break;
                    case "date_upload": photo["dateupload"] = p["dateupload"]; break;
                    case "date_taken": photo["datetaken"] = p["datetaken"]; break;
                    case "owner_name": photo["ownername"] = p["ownername"]; break;
                    case "tags": photo["tags"] = p["tags"]; break;
                }
            }
            return photo;
        }
    }
}
