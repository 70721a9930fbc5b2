/*
 * Reads a folder of images and turns each file's EXIF metadata into fifteen parallel text lists
 * for a Grasshopper component. The component takes one folder path, and GetFilesFrom collects the
 * image files directly inside it. SolveInstance then reads each file with ExifLibrary and adds one
 * entry per file to every list, whether or not the tag exists. Rational values are turned into
 * decimals by splitting their text on a slash, GPS coordinates get a sign from their reference
 * tags, and absent fields become "null" or "0". The lists are then written to the outputs in the
 * order the outputs were registered.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using ClassLibrary1.Properties;
using Grasshopper.Kernel;
using ExifLibrary;

namespace MosquitoEXIF
{
    /// <summary>
    /// A component with one item input and fifteen list outputs; it keeps no state between
    /// solutions, because every list is built fresh inside SolveInstance.
    /// </summary>
    public class MosquitoEXIF : GH_Component
    {
        /// <summary>
        /// The base arguments give the name, nickname, description, tab and panel under which the
        /// component appears in Grasshopper.
        /// </summary>
        public MosquitoEXIF()
            : base("EXIF", "EXIF", "Extract EXIF data from Photos by Alex Rowe", "Mosquito", "Image")
        {}

        /// <summary>
        /// A single text input, read at index 0 in SolveInstance; with item access, a list of paths
        /// makes Grasshopper run SolveInstance once for each path.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("String", "Folder", "The folder that contains the photo's", GH_ParamAccess.item);
        }

        /// <summary>
        /// The order of these outputs fixes the indices 0 to 14 that SolveInstance passes to
        /// SetDataList, so adding, removing or reordering an output means renumbering those calls
        /// to match.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("String", "Title", "The image filename", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Date", "The Date the image was taken", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Latitude", "The Geo Latitude", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Longitude", "The Geo Longitude", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Altitude", "The Geo Longitude", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Author", "The User", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Aperture", "The Aperture value", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Brightness", "The Brightness value", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Exposure", "The Exposure Time", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "FNumber", "The FNumber", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "FocalLen", "The Focal Length", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "ISO", "The ISO speed rating", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Shutter", "The Shutter speed value", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Device", "The Device used to take the photo", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "FilePath", "The full file path to the photo", GH_ParamAccess.list);
        }
        /// <summary>
        /// Returns the paths of files in searchFolder whose extension matches any filter. It runs
        /// one Directory.GetFiles search per filter and concatenates the results, so the array is
        /// grouped by filter order rather than sorted by name. With isRecursive false only the
        /// folder itself is searched, while true also searches every subfolder. An empty filters
        /// array gives an empty result, and a missing folder makes Directory.GetFiles throw.
        /// </summary>
        public static string[] GetFilesFrom(string searchFolder, string[] filters, bool isRecursive)
        {
            List<string> filesFound = new List<string>();
            var searchOption = isRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (var filter in filters)
            {
                // Each filter becomes a wildcard pattern, so "jpg" gives "*.jpg".
                filesFound.AddRange(Directory.GetFiles(searchFolder, string.Format("*.{0}", filter), searchOption));
            }
            return filesFound.ToArray();
        }
        /// <summary>
        /// Builds the fifteen output lists in step: on every branch each file adds exactly one
        /// entry to every list, so entry n of any output describes the same file as entry n of
        /// Title and FilePath.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string folder = "";

            List<string> Title = new List<string>();
            List<string> Date = new List<string>();
            List<string> Lat = new List<string>();
            List<string> Lon = new List<string>();
            List<string> Alt = new List<string>();
            List<string> Auth = new List<string>();
            List<string> Aperture = new List<string>();
            List<string> Brightness = new List<string>();
            List<string> Exposure = new List<string>();
            List<string> FNumber = new List<string>();
            List<string> Focal = new List<string>();
            List<string> ISO = new List<string>();
            List<string> Shutter = new List<string>();
            List<string> Device = new List<string>();
            List<string> FilePath = new List<string>();

            // If no folder path arrives, the solution ends here and no outputs are set.
            if (!DA.GetData(0, ref folder)) { return; }


            // Extensions are given without the dot because GetFilesFrom adds the "*." prefix, and
            // the false argument keeps the search to the top folder.
            string[] filters = new string[] { "jpg", "jpeg", "png", "gif", "tiff", "bmp" };
            string[] files = GetFilesFrom(folder, filters, false);

            for (int i = 0; i < files.Length; i++)
            {
                // Every matched file is read as EXIF; a file that can't be read that way, such as
                // a PNG, GIF or BMP, is listed with the markers for absent fields.
                ExifFile file;
                // Catching the read error keeps one unreadable file from stopping the whole
                // solution; the loop goes on to the next path.
                try { file = ExifFile.Read(files[i]); }
                catch (Exception) { file = new ExifFile(); }
                Title.Add(Path.GetFileName(files[i]));
                FilePath.Add(files[i]);

                // The capture time is passed on in the property's own text form, and a missing one
                // is written as the string "null" rather than as an empty item.
                if (file.Properties.ContainsKey(ExifTag.DateTimeOriginal))
                {
                    string Stamp = file.Properties[ExifTag.DateTimeOriginal].ToString();
                    Date.Add(Stamp);
                }
                else
                {
                    Date.Add("null");
                }

                // The GPS path needs the longitude, the latitude and both reference tags.
                if (file.Properties.ContainsKey(ExifTag.GPSLongitude) && file.Properties.ContainsKey(ExifTag.GPSLatitude) && file.Properties.ContainsKey(ExifTag.GPSLongitudeRef) && file.Properties.ContainsKey(ExifTag.GPSLatitudeRef))
                {
                    // Both multipliers start at 1 and turn to -1 only when the reference text is
                    // exactly "West" or "South". For example, a longitude of 2.5 with reference
                    // "West" is output as "-2.5", and any other reference text leaves the value
                    // positive.
                    int dirLat = 1;
                    int dirLon = 1;
                    ExifProperty dirlon = file.Properties[ExifTag.GPSLongitudeRef];
                    string dirLong = dirlon.ToString();
                    if (dirLong.Equals("West")) { dirLon = -1; }
                    ExifProperty dirlat = file.Properties[ExifTag.GPSLatitudeRef];
                    string dirLati = dirlat.ToString();
                    if (dirLati.Equals("South")) { dirLat = -1; }

                    // ToFloat gives each coordinate as one decimal number before its sign
                    // multiplier is applied.
                    GPSLatitudeLongitude lons = file.Properties[ExifTag.GPSLongitude] as GPSLatitudeLongitude;
                    Lon.Add((lons.ToFloat() * dirLon).ToString());
                    GPSLatitudeLongitude lats = file.Properties[ExifTag.GPSLatitude] as GPSLatitudeLongitude;
                    Lat.Add((lats.ToFloat() * dirLat).ToString());
                    // Altitude is read only when all four coordinate tags are present, and without
                    // GPSAltitude it defaults to "0".
                    if (file.Properties.ContainsKey(ExifTag.GPSAltitude))
                    {
                        string Elevation = file.Properties[ExifTag.GPSAltitude].ToString();
                        // The property text is taken as numerator/denominator, so "1234/10" splits
                        // into 1234 and 10 and gives "123.4".
                        string[] elev = Elevation.Split(new string[] { "/" }, StringSplitOptions.None);
                        float el1 = float.Parse(elev[0]);
                        float el2 = float.Parse(elev[1]);
                        string el3 = (el1 / el2).ToString();
                        Alt.Add(el3);
                    }
                    else
                    {
                        Alt.Add("0");
                    }

                }
                else
                {
                    // Without all four GPS tags, latitude, longitude and altitude are each
                    // reported as "0".
                    Lon.Add("0");
                    Lat.Add("0");
                    Alt.Add("0");
                }

                // Text fields (Date, Author, Device) use "null" when absent, while numeric fields
                // use "0".
                if (file.Properties.ContainsKey(ExifTag.Artist))
                    Auth.Add(file.Properties[ExifTag.Artist].ToString());
                else
                    Auth.Add("null");

                // Aperture, brightness, exposure, f-number, focal length and shutter all use the
                // same step: the rational's text is split on "/" and the first part divided by the
                // second, so "28/10" becomes "2.8".
                if (file.Properties.ContainsKey(ExifTag.ApertureValue))
                {
                    string aper = file.Properties[ExifTag.ApertureValue].ToString();
                    string[] aperParts = aper.Split(new string[] { "/" }, StringSplitOptions.None);
                    float ape1 = float.Parse(aperParts[0]);
                    float ape2 = float.Parse(aperParts[1]);
                    string ape3 = (ape1 / ape2).ToString();
                    Aperture.Add(ape3);
                }
                else
                {
                    Aperture.Add("0");
                }

                // float.Parse accepts a leading minus, so a negative rational such as "-3/2"
                // becomes "-1.5".
                if (file.Properties.ContainsKey(ExifTag.BrightnessValue))
                {
                    string Bright = file.Properties[ExifTag.BrightnessValue].ToString();
                    string[] BrightParts = Bright.Split(new string[] { "/" }, StringSplitOptions.None);
                    float Bright1 = float.Parse(BrightParts[0]);
                    float Bright2 = float.Parse(BrightParts[1]);
                    string Bright3 = (Bright1 / Bright2).ToString();
                    Brightness.Add(Bright3);
                }
                else
                {
                    Brightness.Add("0");
                }

                // An exposure of "1/250" gives 1 divided by 250, output as "0.004".
                if (file.Properties.ContainsKey(ExifTag.ExposureTime))
                {
                    string Expo = file.Properties[ExifTag.ExposureTime].ToString();
                    string[] ExpoParts = Expo.Split(new string[] { "/" }, StringSplitOptions.None);
                    float Expo1 = float.Parse(ExpoParts[0]);
                    float Expo2 = float.Parse(ExpoParts[1]);
                    string Expo3 = (Expo1 / Expo2).ToString();
                    Exposure.Add(Expo3);
                }
                else
                {
                    Exposure.Add("0");
                }

                // The f-number uses the same split-and-divide step, so "56/10" becomes "5.6".
                if (file.Properties.ContainsKey(ExifTag.FNumber))
                {
                    string Fnum = file.Properties[ExifTag.FNumber].ToString();
                    string[] FnumParts = Fnum.Split(new string[] { "/" }, StringSplitOptions.None);
                    float Fnum1 = float.Parse(FnumParts[0]);
                    float Fnum2 = float.Parse(FnumParts[1]);
                    string Fnum3 = (Fnum1 / Fnum2).ToString();
                    FNumber.Add(Fnum3);
                }
                else
                {
                    FNumber.Add("0");
                }

                if (file.Properties.ContainsKey(ExifTag.FocalLength))
                {
                    string FocalLen = file.Properties[ExifTag.FocalLength].ToString();
                    string[] FocalParts = FocalLen.Split(new string[] { "/" }, StringSplitOptions.None);
                    float Focal1 = float.Parse(FocalParts[0]);
                    float Focal2 = float.Parse(FocalParts[1]);
                    string Focal3 = (Focal1 / Focal2).ToString();
                    Focal.Add(Focal3);
                }
                else
                {
                    Focal.Add("0");
                }

                // ISO is copied as text without the split, unlike the rational fields around it.
                if (file.Properties.ContainsKey(ExifTag.ISOSpeedRatings))
                {
                    string Speed = file.Properties[ExifTag.ISOSpeedRatings].ToString();
                    ISO.Add(Speed);
                }
                else
                {
                    ISO.Add("0");
                }

                if (file.Properties.ContainsKey(ExifTag.ShutterSpeedValue))
                {
                    string Shut = file.Properties[ExifTag.ShutterSpeedValue].ToString();
                    string[] ShutParts = Shut.Split(new string[] { "/" }, StringSplitOptions.None);
                    float Shut1 = float.Parse(ShutParts[0]);
                    float Shut2 = float.Parse(ShutParts[1]);
                    string Shut3 = (Shut1 / Shut2).ToString();
                    Shutter.Add(Shut3);
                }
                else
                {
                    Shutter.Add("0");
                }

                // Device joins make and model with a space, so make "A" and model "B" give "A B".
                // A model without a make is not used, and the entry is "null".
                if (file.Properties.ContainsKey(ExifTag.Make))
                {
                    string make = file.Properties[ExifTag.Make].ToString();
                    if (file.Properties.ContainsKey(ExifTag.Model))
                    {
                        string model = file.Properties[ExifTag.Model].ToString();
                        make = make + " " + model;
                    }
                    Device.Add(make);
                }
                else
                {
                    Device.Add("null");
                }

            }

            // Indices 0 to 14 follow the order in RegisterOutputParams, with Lat at 2 and Lon at 3
            // to match Latitude being registered before Longitude.
            DA.SetDataList(0, Title);
            DA.SetDataList(1, Date);
            DA.SetDataList(2, Lat);
            DA.SetDataList(3, Lon);
            DA.SetDataList(4, Alt);
            DA.SetDataList(5, Auth);
            DA.SetDataList(6, Aperture);
            DA.SetDataList(7, Brightness);
            DA.SetDataList(8, Exposure);
            DA.SetDataList(9, FNumber);
            DA.SetDataList(10, Focal);
            DA.SetDataList(11, ISO);
            DA.SetDataList(12, Shutter);
            DA.SetDataList(13, Device);
            DA.SetDataList(14, FilePath);
        }

        /// <summary>
        /// Grasshopper identifies the component by this fixed value in saved definitions, so it has
        /// to stay the same between builds.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("0148E908-AED6-47ca-94C2-814A1A44EE7B"); }
        }
        /// <summary>
        /// The icon shown for the component, taken from the project's embedded resources.
        /// </summary>
        protected override Bitmap Icon
        {
            get { return Resources.exif24; }
        }

    }
}
