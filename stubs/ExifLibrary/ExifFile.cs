// Replacement for ExifLibrary, which no registry here serves: only what 001 MosquitoEXIF calls. The reading
// is handed on to the MetadataExtractor package.
using System.Collections.Generic;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;

namespace ExifLibrary
{
    public enum ExifTag
    {
        DateTimeOriginal, GPSLatitude, GPSLongitude, GPSLatitudeRef, GPSLongitudeRef, GPSAltitude, Artist,
        ApertureValue, BrightnessValue, ExposureTime, FNumber, FocalLength, ISOSpeedRatings, ShutterSpeedValue, Make, Model
    }

    /// <summary>A tag's value as text: rationals as "numerator/denominator", GPS references as North, South, East or West.</summary>
    public class ExifProperty
    {
        readonly string text;

        public ExifProperty(string text) { this.text = text; }

        public override string ToString() { return text; }
    }

    /// <summary>A GPS latitude or longitude as degrees, minutes and seconds.</summary>
    public class GPSLatitudeLongitude : ExifProperty
    {
        readonly Rational[] dms;

        public GPSLatitudeLongitude(Rational[] dms) : base(string.Join(" ", dms.Select(Text))) { this.dms = dms; }

        public float ToFloat() { return (float)(dms[0].ToDouble() + dms[1].ToDouble() / 60 + dms[2].ToDouble() / 3600); }

        internal static string Text(Rational r) { return r.Numerator + "/" + r.Denominator; }
    }

    public class ExifFile
    {
        /// <summary>
        /// Only the sixteen tags in this table are read, so any other tag the image holds never
        /// appears in Properties; the library this imitates loads every tag it finds in the file.
        /// </summary>
        static readonly Dictionary<ExifTag, int> TagIds = new Dictionary<ExifTag, int>
        {
            { ExifTag.DateTimeOriginal, ExifDirectoryBase.TagDateTimeOriginal },
            { ExifTag.GPSLatitude, GpsDirectory.TagLatitude },
            { ExifTag.GPSLongitude, GpsDirectory.TagLongitude },
            { ExifTag.GPSLatitudeRef, GpsDirectory.TagLatitudeRef },
            { ExifTag.GPSLongitudeRef, GpsDirectory.TagLongitudeRef },
            { ExifTag.GPSAltitude, GpsDirectory.TagAltitude },
            { ExifTag.Artist, ExifDirectoryBase.TagArtist },
            { ExifTag.ApertureValue, ExifDirectoryBase.TagAperture },
            { ExifTag.BrightnessValue, ExifDirectoryBase.TagBrightnessValue },
            { ExifTag.ExposureTime, ExifDirectoryBase.TagExposureTime },
            { ExifTag.FNumber, ExifDirectoryBase.TagFNumber },
            { ExifTag.FocalLength, ExifDirectoryBase.TagFocalLength },
            { ExifTag.ISOSpeedRatings, ExifDirectoryBase.TagIsoEquivalent },
            { ExifTag.ShutterSpeedValue, ExifDirectoryBase.TagShutterSpeed },
            { ExifTag.Make, ExifDirectoryBase.TagMake },
            { ExifTag.Model, ExifDirectoryBase.TagModel },
        };

        static readonly Dictionary<string, string> Directions = new Dictionary<string, string>
        {
            { "N", "North" }, { "S", "South" }, { "E", "East" }, { "W", "West" },
        };

        public readonly Dictionary<ExifTag, ExifProperty> Properties = new Dictionary<ExifTag, ExifProperty>();

        /// <summary>Reads the EXIF tags of a JPEG; one without EXIF gives no properties, and a file that is no JPEG throws.</summary>
        public static ExifFile Read(string filename)
        {
            var directories = JpegMetadataReader.ReadMetadata(filename);
            var file = new ExifFile();
            foreach (var tag in TagIds)
            {
                bool gps = tag.Key.ToString().StartsWith("GPS");
                var directory = directories.OfType<ExifDirectoryBase>()
                    .FirstOrDefault(d => d is GpsDirectory == gps && d.ContainsTag(tag.Value));
                if (directory == null) continue;
                var value = directory.GetObject(tag.Value);
                string text = directory.GetString(tag.Value).TrimEnd('\0', ' ');
                if (value is Rational[]) file.Properties[tag.Key] = new GPSLatitudeLongitude((Rational[])value);
                else if (value is Rational) file.Properties[tag.Key] = new ExifProperty(GPSLatitudeLongitude.Text((Rational)value));
                else file.Properties[tag.Key] = new ExifProperty(tag.Key.ToString().EndsWith("Ref") && Directions.ContainsKey(text) ? Directions[text] : text);
            }
            return file;
        }
    }
}
