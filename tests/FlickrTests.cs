using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using FlickrServer;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>Starts the Flickr stand-in on a free port of this machine and points FLICKR_API_URL at it.</summary>
    public class FlickrFixture : IDisposable
    {
        public readonly FlickrService Service;
        public readonly StringWriter Log = new StringWriter();

        public FlickrFixture()
        {
            // Binding to port 0 lets the system choose an unused port; the listener is stopped at
            // once so the service can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Service = new FlickrService(port, Log);
            Service.Start();
            // Set after Start, so the variable names a service that is already listening; the REST
            // path is appended to the service's base address.
            Environment.SetEnvironmentVariable("FLICKR_API_URL", Service.BaseUrl + "services/rest/");
        }

        /// <summary>
        /// xUnit calls this once, after every test of the class has run.
        /// </summary>
        public void Dispose() { Service.Stop(); }
    }

    public class FlickrTests : IClassFixture<FlickrFixture>
    {
        readonly FlickrFixture flickr;

        public FlickrTests(FlickrFixture flickr) { this.flickr = flickr; }

        /// <summary>
        /// Inputs after the search text are name/value pairs taken two at a time, so an odd count
        /// throws on the missing value. One NewSolution runs before the component is returned.
        /// </summary>
        static MosquitoFlicker.MosquitoFlicker Search(Host host, string search, params object[] inputs)
        {
            var component = host.Add<MosquitoFlicker.MosquitoFlicker>();
            host.Set(component, "Search", search);
            for (int i = 0; i < inputs.Length; i += 2) host.Set(component, (string)inputs[i], inputs[i + 1]);
            host.Doc.NewSolution();
            return component;
        }

        static List<string> Titles(MosquitoFlicker.MosquitoFlicker component)
        {
            return Host.Out(component, "Title").Cast<string>().ToList();
        }

        [Fact]
        public void SearchGivesOnePageOfPhotos()
        {
            var host = new Host();
            // With Return 2 and Page 1 the first page holds two photos out of four pages; every
            // output here but GeoPoint is compared as text.
            var flicker = Search(host, "bridge", "Return", "2", "Page", 1);
            Assert.Equal(new[] { "Brick model", "Harbour Bridge" }, Titles(flicker));
            Assert.Equal(new object[] { "4" }, Host.Out(flicker, "Pages"));
            Assert.Equal(new object[] { "Theo Park", "Sam Okafor" }, Host.Out(flicker, "User"));
            Assert.Equal(new object[] { "5009", "5008" }, Host.Out(flicker, "IDs"));
            Assert.Equal(new object[] { "bridge model lego", "bridge sydney" }, Host.Out(flicker, "Tags"));
            Assert.Equal(new object[] { "2022-07-10 19:20:00", "2022-02-03 12:00:00" }, Host.Out(flicker, "Date"));
            Assert.Equal(new object[] { "1657480000", "1643890000" }, Host.Out(flicker, "DateUpld"));
            Assert.Equal("The coathanger at noon", Host.Out(flicker, "Info")[1]);
            Assert.Equal(flickr.Service.BaseUrl + "images/5008.jpg", Host.Out(flicker, "URL")[1]);
            Assert.Equal(flickr.Service.BaseUrl + "images/5008_t.jpg", Host.Out(flicker, "sURL")[1]);
            // GeoPoint carries longitude in X and latitude in Y; the first photo's point is the
            // origin.
            var geo = Host.Out(flicker, "GeoPoint").Cast<Point3d>().ToList();
            Assert.Equal(new Point3d(0, 0, 0), geo[0]);
            Assert.Equal(151.2108, geo[1].X, 3);
            Assert.Equal(-33.8523, geo[1].Y, 3);

            // Changing only Page and solving again gives the next two photos of the same search.
            host.Set(flicker, "Page", 2);
            host.Doc.NewSolution();
            Assert.Equal(new[] { "Bay lights", "Brooklyn Bridge" }, Titles(flicker));

            // Page 0 is sent as page 1: the last REST request in the log carries &page=1&.
            host.Set(flicker, "Page", 0);
            host.Doc.NewSolution();
            Assert.Contains("&page=1&", flickr.Log.ToString().Split('\n').Last(l => l.Contains("rest")));
        }

        [Fact]
        public void TagsSearchLeavesOutTextMatches()
        {
            // Without Tags the search gives seven photos; with Tags true only these five remain,
            // in this order.
            Assert.Equal(7, Titles(Search(new Host(), "bridge")).Count);
            Assert.Equal(new[] { "Brick model", "Harbour Bridge", "Brooklyn Bridge", "Tower Bridge", "Golden Gate Bridge at dusk" },
                Titles(Search(new Host(), "bridge", "Tags", true)));
        }

        [Fact]
        public void GeoSearchKeepsThePhotosInRange()
        {
            // Each call searches at the same latitude and longitude and appends further name/value
            // pairs.
            Func<object[], List<string>> near = more => Titles(Search(new Host(), "london",
                new object[] { "Latitude", "51.5055", "Longitude", "-0.0754" }.Concat(more).ToArray()));
            Assert.Equal(new[] { "Morning over the river", "Tower Bridge" }, near(new object[] { "Radius", 2 }));
            // The same radius number in miles reaches further and adds Borough Market.
            Assert.Equal(new[] { "Borough Market", "Morning over the river", "Tower Bridge" }, near(new object[] { "Radius", 2, "Units", "mi" }));
            Assert.Equal(4, near(new object[] { "Radius", 31, "Units", "km" }).Count);
            // A radius of 32 or more is left out, and the service's own 5 km applies.
            Assert.Equal(3, near(new object[] { "Radius", 40 }).Count);
        }

        [Fact]
        public void SearchThatMatchesNothingGivesEmptyLists()
        {
            // A search with no match still outputs one Pages item, "0", and an empty Title list.
            var flicker = Search(new Host(), "volcano");
            Assert.Empty(Titles(flicker));
            Assert.Equal(new object[] { "0" }, Host.Out(flicker, "Pages"));
        }

        [Fact]
        public void ImageDownloadSavesEachImageAsJpegAndPassesOverFailures()
        {
            var host = new Host();
            var flicker = Search(host, "bridge", "Return", "2");
            var download = host.Add<SonicImageDownload.SonicImageDownload>();
            // A fresh folder for each run; the trailing separator lets expected paths be built by
            // plain concatenation.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            host.Doc.Wire(flicker.Output("URL"), download.Input("ImageURL"));
            host.Set(download, "Name", "photo");
            host.Set(download, "Directory", folder);
            host.Set(download, "Reload", false);
            host.Doc.NewSolution();
            var expected = new object[] { folder + "photo1.jpg", folder + "photo2.jpg" };
            // Waits for both paths, since the files are saved after the solution returns.
            Assert.True(Host.Within(() => Host.Out(download, "FilePath").Count == 2));
            Assert.Equal(expected, Host.Out(download, "FilePath"));
            // Files are named Name plus a number from 1 and saved as JPEG, which the decoded
            // image's format confirms.
            using (var image = System.Drawing.Image.FromFile(folder + "photo2.jpg"))
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);

            // Counts log lines requesting 5008.jpg, reading the log under a lock on the writer.
            Func<int> fetched = () => { lock (flickr.Log) return flickr.Log.ToString().Split('\n').Count(l => l.Contains("/images/5008.jpg")); };
            int before = fetched();
            host.Set(download, "Reload", true);
            host.Doc.NewSolution();
            // Turning Reload on fetches that image exactly once more and still yields the same two
            // paths.
            Assert.True(Host.Within(() => fetched() == before + 1 && Host.Out(download, "FilePath").Count == 2));
            Assert.Equal(expected, Host.Out(download, "FilePath"));

            var other = host.Add<SonicImageDownload.SonicImageDownload>();
            // Two URLs set directly: the first does not exist on the service, the second does.
            host.Set(other, "ImageURL", flickr.Service.BaseUrl + "images/missing.jpg", flickr.Service.BaseUrl + "images/5001.jpg");
            host.Set(other, "Name", "again");
            host.Set(other, "Directory", folder);
            // Reload is optional and left unconnected here.
            host.Doc.NewSolution();
            // The failed URL is passed over and numbering counts saved files only, so the second
            // URL becomes again1.jpg, not again2.jpg.
            Assert.True(Host.Within(() => Host.Out(other, "FilePath").Count == 1));
            Assert.Equal(new object[] { folder + "again1.jpg" }, Host.Out(other, "FilePath"));
        }
    }
}
