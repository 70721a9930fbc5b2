using System;
using System.IO;
using System.Globalization;
using Newtonsoft.Json;
using System.Collections.Generic;
using ClassLibrary1.Properties;

using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Newtonsoft.Json.Linq;

using System.Net;

namespace MosquitoFlicker
{
    public class MosquitoFlicker : GH_Component
    {
        public MosquitoFlicker()
          : base("MosquitoFlicker", "Flicker",
              "Flicker API tap  by Melbelix",
              "Mosquito", "Media")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input order here sets the indices 0 to 11 that SolveInstance reads. Reordering these
            // lines means updating every GetData call.
            pManager.Register_StringParam("String", "Search", "The photo tag you wish to search for");
            pManager.Register_StringParam("String", "Return", "The number of returns, 100 is default if, 500 max");
            pManager.Register_StringParam("String", "StartDate", "The date you wish to search from: yyyy-mm-dd");
            pManager.Register_StringParam("String", "EndDate", "The date you wish to search to: yyyy-mm-dd");
            pManager.Register_StringParam("String", "Latitude", "Geo-Latitude you wish to search");
            pManager.Register_StringParam("String", "Longitude", "Geo-Longitude you wish to search");
            pManager.Register_IntegerParam("Integer", "Radius", "The Radius - MUST be greater than zero and less than 20 miles (or 32 kilometers)");
            pManager.Register_StringParam("String", "Units", "Radius is in km or miles? it will be km if left open - Input is mi or km ");
            pManager.Register_BooleanParam("Boolean", "hasGeo", "Must the photo contain Geo-Data?");
            pManager.Register_BooleanParam("Boolean", "Tags", "Search through photo tags instead of both tags and photo description?");
            pManager.Register_IntegerParam("Integer", "Page", "Itterate through pages by specifying them here");
            pManager.Register_StringParam("String", "UserID", "The users flickr account you would like to search");
            //sets the params to optional in grasshopper
            pManager[1].Optional = true;
            // Every input except Search (index 0) is optional, so the component runs with only a
            // search term.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;
            pManager[11].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs 0 to 8 and 10 are lists filled per photo. Output 9 (Pages) holds a single
            // value for the whole query.
            pManager.Register_StringParam("String", "User", "The Users Screen Name", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Title", "The Title of the image", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Date", "The Date the image was taken", GH_ParamAccess.list);
            pManager.Register_PointParam("Point", "GeoPoint", "The point at which the image was taken", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Info", "The Date the image was taken", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "URL", "URL to the image", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "sURL", "URL to a small image version", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "IDs", "The images ID, usefull for culling/finding duplicates", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Tags", "The Tags associated with this image", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Pages", "Tells you how many pages are available");
            pManager.Register_StringParam("String", "DateUpld", "Date that the file was uploaded (Format in second since Epoch");

        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The "null" strings mark inputs that were left unset, because GetData does not change
            // the variable when an optional input has no data. A user who literally types "null"
            // is treated the same as leaving the input open.
            string search = "null";
            string inReturn = "null";
            string startDate = "null";
            string endDate = "null";
            string lat = "null";
            string lon = "null";
            int rad = 0;
            string units = "null";
            bool hasGeo = false;
            bool tag = false;
            int page = 0;
            string uID = "null";

            List<string> users = new List<string>();
            List<string> titles = new List<string>();
            List<string> dates = new List<string>();
            List<Point3d> geoLoc = new List<Point3d>();
            List<string> info = new List<string>();
            List<string> mediumURLs = new List<string>();
            List<string> smallURLs = new List<string>();
            List<string> URLid = new List<string>();
            List<string> Tags = new List<string>();
            List<string> DateUploaded = new List<string>();

            //by calling the data from the doors its making them "in" so to speak, fed into the function
            if (!DA.GetData<string>(0, ref search)) { return; }
            DA.GetData<string>(1, ref inReturn);
            DA.GetData<string>(2, ref startDate);
            DA.GetData<string>(3, ref endDate);
            DA.GetData<string>(4, ref lat);
            DA.GetData<string>(5, ref lon);
            DA.GetData<int>(6, ref rad);
            DA.GetData<string>(7, ref units);
            DA.GetData<bool>(8, ref hasGeo);
            DA.GetData<bool>(9, ref tag);
            DA.GetData<int>(10, ref page);
            DA.GetData<string>(11, ref uID);

            //This constucts the URL that will go out to flickr, changing it here will change it globally
            string url = (Environment.GetEnvironmentVariable("FLICKR_API_URL") ?? "https://api.flickr.com/services/rest/") + "?method=flickr.photos.search&api_key=YOUR_API_KEY";

            if (!uID.Equals("null"))
            {
                url += "&user_id=" + uID; //can add many more types of search here.
            }
            if (tag)
            {
                url += "&tags=" + Uri.EscapeDataString(search);
            }
            else
            {
                url += "&text=" + Uri.EscapeDataString(search);
            }

            if (!startDate.Equals("null"))
            {
                url += "&min_upload_date=" + startDate;
            }
            if (!endDate.Equals("null"))
            {
                url += "&max_upload_date=" + endDate;
            }
            if (!inReturn.Equals("null"))
            {
                url += "&per_page=" + inReturn;
            }
            // A page of 0, which is also the unset default, is sent as page 1, so the service
            // always gets a page of 1 or more.
            if (page == 0)
            {
                page = 1;
            }
            url += "&page=" + page;
            if (hasGeo)
            {
                url += "&has_geo=1";
            }
            if (rad != 0)
            {
                // Radius is only sent when it is non-zero and below 32. Larger values are left out
                // of the query without any warning, and the search then runs with no radius.
                if (rad < 32)
                {
                    url += "&radius=" + rad; //radius of search, this can be a factor because sometimes you need a whole city, sometimes a room.
                }
            }
            if (!lat.Equals("null") && !lon.Equals("null"))
            {
                url += "&lat=" + lat;
                url += "&lon=" + lon;
            }
            // The units match only the exact lowercase "km" or "mi". Anything else is left out,
            // and the service falls back to its own default unit.
            if (units.Equals("km") || units.Equals("mi"))
            {
                url += "&radius_units=" + units;
            }

            //This is an added set of strings added to the URL for more data
            url += "&extras=geo,url_t,url_m,description,license,date_upload,date_taken,owner_name,tags";
            url += "&format=json&nojsoncallback=1";//this is a format selection.
            // An unencoded # would start a URL fragment and cut off the rest of the query, so it
            // is escaped here. Commas from the extras list are escaped too. The search text is
            // encoded where it is added.
            string requestUrl = url.Replace("#", "%23");//encodes the URL so it can be read by flickr
            requestUrl = requestUrl.Replace(",", "%2C");//^

            WebClient client = new WebClient();
            // The request is synchronous, so the canvas waits until the service responds. Any
            // network failure throws out of SolveInstance.
            Stream grabDat = client.OpenRead(requestUrl);
            StreamReader grab = new StreamReader(grabDat);

            //this puts the JSON from the URL into a string
            string line = "";
            string text = "";
            // The loop ends only after ReadLine returns null, so the text picks up one extra
            // newline at the end. JObject.Parse ignores this trailing whitespace.
            while (line != null)
            {
                line = grab.ReadLine();
                text = text + line;
                text = text + "\n";
            }
            grab.Close();
            client.Dispose();

            //This is all the different data we're turning the JSON into using Newtonsoft.JSON in this plugin
            JObject nParse = JObject.Parse(text);
            // nParse2 and nPages both come from the same "photos" object. One is read for the
            // photo array and the other for the page count.
            JObject nParse2 = JObject.FromObject(nParse["photos"]);
            JToken nPages = JToken.FromObject(nParse["photos"]);
            string pages = nPages["pages"].ToString();//gives us the number of pages we can search.

            JArray nList = (JArray)nParse2["photo"];

            // Pages is a single-item output, so it is set once, before the per-photo lists are
            // filled.
            DA.SetData(9, pages);//we set our pages in the DA.

            for (int i = 0; i < nList.Count; i++) //This is just going through each JSON object and putting it into the string
            {
                JToken photo = nList[i];
                string owner = photo["ownername"].ToString();
                users.Add(owner);
                string name = photo["title"].ToString();
                titles.Add(name);
                string date = photo["datetaken"].ToString();
                dates.Add(date);
                string dDate = photo["dateupload"].ToString();
                DateUploaded.Add(dDate);
                string lati = (string)photo["latitude"];
                string longi = (string)photo["longitude"];
                // Longitude goes to X and latitude to Y, with Z fixed at 0, so the points plot as
                // a flat map. The coordinates are read as dotted decimals, given as numbers or as
                // text, whatever the culture, keeping only about 7 significant digits of each.
                Point3d lPoint = new Point3d(float.Parse(longi, CultureInfo.InvariantCulture), float.Parse(lati, CultureInfo.InvariantCulture), 0);
                geoLoc.Add(lPoint);
                JObject description = JObject.FromObject(photo["description"]);
                // The description arrives as an object, and only its "_content" text is kept.
                string des = description["_content"].ToString();
                info.Add(des);
                // "null" placeholders keep every list the same length, so index i in each output
                // refers to the same photo. Fields read without such a check (ownername, title,
                // datetaken, latitude and so on) throw if a photo lacks them.
                if (photo["url_m"] != null) //we're setting up some checks here in case specific pieces of information is missing from the photo.
                {
                    string uRL = photo["url_m"].ToString();
                    mediumURLs.Add(uRL);
                }
                else
                {
                    mediumURLs.Add("null"); //null saved so that the sorting stays in line.
                }
                if (photo["url_t"] != null)
                { 
                    string sURL = photo["url_t"].ToString();
                    smallURLs.Add(sURL);
                }
                else
                {
                    smallURLs.Add("null");
                }
                string ID = photo["id"].ToString();
                URLid.Add(ID);
                string tagz = photo["tags"].ToString();
                Tags.Add(tagz);
            }

            //This sets the data to the "out" doors on the component. We wouldn't be able to see this if we didn't output it in the component.
            DA.SetDataList(0, users);
            DA.SetDataList(1, titles);
            DA.SetDataList(2, dates);
            DA.SetDataList(3, geoLoc);
            DA.SetDataList(4, info);
            DA.SetDataList(5, mediumURLs);
            DA.SetDataList(6, smallURLs);
            DA.SetDataList(7, URLid);
            DA.SetDataList(8, Tags);
            // Output 10 comes after the Pages output at index 9. These indices must keep matching
            // the order in RegisterOutputParams.
            DA.SetDataList(10, DateUploaded);
        }
        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.flickr24;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper uses this GUID to identify the component in saved files, so a changed
            // value breaks existing definitions.
            get { return new Guid("8CF1D967-77BF-400e-8437-EC865647E13B"); }
        }
    }
}
