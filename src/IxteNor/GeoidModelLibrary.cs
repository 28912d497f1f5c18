/*
 * Collects the available geoid models and converts header angles between decimal degrees,
 * arc-seconds and ISG degree-minute-second strings.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace IxteNor
{
    public static class GeoidModelLibrary
    {
        //Ellipsoid plus one model per geoid file in %AECCCONTENT_DIR%\Geoid Models\, keyed by Name
        public static Dictionary<string, GeoidModelFile> GetGeoidLibrary()
        {
            var library = new Dictionary<string, GeoidModelFile>
            {
                ["Ellipsoid"] = new GeoidModelFile { Name = "Ellipsoid", DisplayName = "Ellipsoid", GeoidModelType = ModelType.KEllipsoid, MinPoint = [-90.0, -180.0], MaxPoint = [90.0, 180.0] }
            };
            // When the variable is unset, the path becomes a relative "Geoid Models" folder,
            // resolved against the current directory.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("AECCCONTENT_DIR") ?? "", "Geoid Models");
            if (!Directory.Exists(folder))
            {
                return library;
            }
            // Files are read in sorted order, and a later file with the same name minus its
            // extension replaces an earlier one. A file named Ellipsoid.isg would replace the
            // built-in Ellipsoid entry.
            foreach (string fileName in Directory.GetFiles(folder).OrderBy(f => f))
            {
                GeoidModelFile gmf = new GeoidModelFile();
                // A file with the .isg extension goes to IsgReader. Otherwise, only a name
                // containing OSGM15 is tried with OsgmReader, and any other file is skipped.
                bool read = Path.GetExtension(fileName).Equals(".isg", StringComparison.OrdinalIgnoreCase) ? IsgReader.ReadHeader(fileName, ref gmf)
                    : Path.GetFileName(fileName).Contains("OSGM15", StringComparison.OrdinalIgnoreCase) && OsgmReader.ReadHeader(fileName, ref gmf);
                if (read)
                {
                    gmf.Name = Path.GetFileNameWithoutExtension(fileName);
                    gmf.FileName = fileName;
                    library[gmf.Name] = gmf;
                }
            }
            return library;
        }

        public static int DecimalToArcSecond(double deg)
        {
            // 0.5° gives 1800, and 1/7200° (0.5") rounds to 0 by banker's rounding.
            return (int)Math.Round(deg * 3600.0);
        }

        //decimal degrees, or ISG 2.0 dms such as -45°30'15.5"
        public static double StringToDegree(string s, bool useDMS)
        {
            if (!useDMS)
            {
                // The invariant culture makes "." the decimal separator whatever the machine's
                // locale.
                return Convert.ToDouble(s, CultureInfo.InvariantCulture);
            }
            // Example: -45°30'15.5" gives 45 + 30/60 + 15.5/3600 ≈ 45.5043056, negated to
            // -45.5043056. Any non-digit may separate the degrees from the minutes, and a string
            // that does not match throws FormatException from int.Parse.
            Match m = Regex.Match(s, @"(-?)(\d+)\D+(\d+)'([\d.]+)""");
            double deg = int.Parse(m.Groups[2].Value) + int.Parse(m.Groups[3].Value) / 60.0 + double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture) / 3600.0;
            return m.Groups[1].Value == "-" ? -deg : deg;
        }
    }
}
