/*
 * Reads ISG geoid grid text files. ReadHeader looks for an "ISG format ... 2.0" line and hands
 * such files to ReadHeader2. Otherwise each reader parses "key = value" or "key : value" lines up
 * to end_of_head and fills a GeoidModelFile with bounds, spacing in degrees and whole arc seconds,
 * row and column counts, datum and nodata. CreateGrid and CreateGridx2 reopen the file, skip the
 * header and the nodes outside a requested window, and return Point3d(longitude, latitude, height)
 * rows from north to south, west to east within a row. CreateGrid needs the arc-second fields and
 * CreateGridx2 the degree fields, so a header read must fill gmf first.
 */
using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.Geometry;

namespace IxteNor
{
    internal class IsgReader
    {
        /// <summary>
        /// Returns true without checking that any key was found; keys absent from the header leave
        /// their zero or empty defaults in gmf.
        /// </summary>
        internal static bool ReadHeader(string fileName, ref GeoidModelFile gmf)
        {

            FileInfo fileInfo = new FileInfo(fileName);
            using StreamReader sr = new StreamReader(fileInfo.OpenRead());

            string modelName = "";
            double minLat = 0.0;
            double maxLat = 0.0;
            double minLon = 0.0;
            double maxLon = 0.0;
            int numRows = 0, numCols = 0;
            double NODATA = 0;
            bool isIsg2 = false;
            string datum = "";
            double deltaLat = 0, deltaLon = 0;

            // This first pass only detects the version. It stops at the version-2 marker or at
            // end_of_head, whichever comes first, so a marker placed after the header is not seen.
            while (!sr.EndOfStream)
            {
                string header = sr.ReadLine();
                if (header.StartsWith("ISG format") && header.EndsWith("2.0"))
                {
                    isIsg2 = true;
                    break;
                }
                else if (header.StartsWith("end_of_head"))
                {
                    break;
                }
            }

            // StreamReader buffers ahead of the stream position, so the buffer must be discarded
            // as well as the stream rewound, or the next reads would continue from stale buffered
            // text.
            sr.DiscardBufferedData();
            sr.BaseStream.Seek(0, SeekOrigin.Begin);

            if (isIsg2)
            {
                sr.Close();
                return ReadHeader2(fileName, ref gmf);
            }


            bool bEndHeads = false;
            while (!sr.EndOfStream && !bEndHeads)
            {
                string field = sr.ReadLine();
                //lat min = 29.37500000000;
                string[] fields = field.Replace("=", ":").Split(':');
                // Keys are trimmed on both sides here. Unknown keys are ignored, and parsing stops
                // at end_of_head or at end of file.
                switch (fields[0].Trim())
                {
                case "model name":
                    modelName = fields[1].Trim();
                    break;
                case "lat min":
                    minLat = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                    break;
                case "lat max":
                    maxLat = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                    break;
                case "lon min":
                    minLon = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                    break;
                case "lon max":
                    maxLon = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                    break;
                case "delta lat":
                    deltaLat = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                    break;
                case "delta lon":
                    deltaLon = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                    break;
                case "nrows":
                    numRows = Convert.ToInt32(fields[1]);
                    break;
                case "ncols":
                    numCols = Convert.ToInt32(fields[1]);
                    break;
                case "reference":
                    datum = fields[1].Trim();
                    break;
                case "nodata":
                    NODATA = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                    break;
                case "end_of_head":
                    bEndHeads = true;
                    break;
                }
            }
            sr.Close();
            // Corners are stored as (latitude, longitude) arrays, so MinPoint[0] is the south edge
            // and MinPoint[1] the west edge, which CreateGridx2 reads back.
            Point2d min = new Point2d(minLat, minLon);
            Point2d max = new Point2d(maxLat, maxLon);
            gmf.GeoidModelType = ModelType.KIsg;
            gmf.DeltaLon = deltaLon;
            gmf.DeltaLat = deltaLat;
            gmf.NumberLat = numRows;
            gmf.NumberLong = numCols;
            gmf.MinPoint = min.ToArray();
            gmf.MaxPoint = max.ToArray();
            gmf.DisplayName = modelName;
            gmf.Datum = datum;
            gmf.NoData = NODATA;

            // Integer arc-second copies of spacing and edges drive the row and column arithmetic
            // in CreateGrid.
            gmf.DeltaLatI = GeoidModelLibrary.DecimalToArcSecond(deltaLat);
            gmf.DeltaLonI = GeoidModelLibrary.DecimalToArcSecond(deltaLon);
            gmf.North = GeoidModelLibrary.DecimalToArcSecond(maxLat);
            gmf.South = GeoidModelLibrary.DecimalToArcSecond(minLat);
            gmf.East = GeoidModelLibrary.DecimalToArcSecond(maxLon);
            gmf.West = GeoidModelLibrary.DecimalToArcSecond(minLon);

            return true;
        }
        /// <summary>
        /// Parses a version-2 header, where "coord units" decides whether angles are read as DMS or
        /// decimal degrees. That line must come before the lat, lon and delta lines, because each
        /// value is converted as soon as it is read, using the current useDMS, which starts out
        /// false.
        /// </summary>
        internal static bool ReadHeader2(string fileName, ref GeoidModelFile gmf)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            using StreamReader sr = new StreamReader(fileInfo.OpenRead());

            string modelName = "";
            double minLat = 0.0;
            double maxLat = 0.0;
            double minLon = 0.0;
            double maxLon = 0.0;
            bool useDMS = false;
            int numRows = 0, numCols = 0;
            double NODATA = 0.0;
            string datum = "";
            double deltalat = 0.0;
            double deltalon = 0.0;

            bool bEndHeads = false;
            while (!sr.EndOfStream && !bEndHeads)
            {
                string field = sr.ReadLine();
                //lat min = 29.37500000000;
                string[] fields = field.Replace("=", ":").Split(':');
                // Only trailing space is trimmed from the key, so a key with leading whitespace
                // matches no case. The datum comes from "ref ellipsoid" rather than "reference".
                switch (fields[0].TrimEnd())
                {
                case "model name":
                    modelName = fields[1];
                    break;
                case "coord units":
                    useDMS = (fields[1].Trim() == "dms" ? true : false);
                    break;
                case "lat min":
                    minLat = GeoidModelLibrary.StringToDegree(fields[1], useDMS);
                    break;
                case "lat max":
                    maxLat = GeoidModelLibrary.StringToDegree(fields[1], useDMS);
                    break;
                case "lon min":
                    minLon = GeoidModelLibrary.StringToDegree(fields[1], useDMS);
                    break;
                case "lon max":
                    maxLon = GeoidModelLibrary.StringToDegree(fields[1], useDMS);
                    break;
                case "delta lat":
                    deltalat = GeoidModelLibrary.StringToDegree(fields[1], useDMS);
                    gmf.DeltaLatI = GeoidModelLibrary.DecimalToArcSecond(deltalat);
                    break;
                case "delta lon":                   
                    deltalon = GeoidModelLibrary.StringToDegree(fields[1], useDMS);
                    gmf.DeltaLonI = GeoidModelLibrary.DecimalToArcSecond(deltalon);
                    break;
                case "nrows":
                    numRows = Convert.ToInt32(fields[1]);
                    break;
                case "ncols":
                    numCols = Convert.ToInt32(fields[1]);
                    break;
                case "ref ellipsoid":
                    datum = fields[1].Trim();
                    break;
                case "nodata":
                    NODATA = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                    break;
                case "end_of_head":
                    bEndHeads = true;
                    break;
                }
            }
            sr.Close();
            Point2d min = new Point2d(minLat, minLon);
            Point2d max = new Point2d(maxLat, maxLon);
            gmf.GeoidModelType = ModelType.KIsg2;
            gmf.North = GeoidModelLibrary.DecimalToArcSecond(maxLat);
            gmf.South = GeoidModelLibrary.DecimalToArcSecond(minLat);
            gmf.East = GeoidModelLibrary.DecimalToArcSecond(maxLon);
            gmf.West = GeoidModelLibrary.DecimalToArcSecond(minLon);
            gmf.DeltaLon = deltalon;
            gmf.DeltaLat = deltalat;
            gmf.NumberLat = numRows;
            gmf.NumberLong = numCols;
            gmf.MinPoint = min.ToArray();
            gmf.MaxPoint = max.ToArray();
            gmf.DisplayName = modelName;
            gmf.Datum = datum;
            gmf.NoData = NODATA;

            return true;
        }
        /// <summary>
        /// Returns grid nodes around the window from minPoint to maxPoint, whose X is longitude and
        /// Y latitude in degrees. It keeps a one-node margin before the window and extra nodes
        /// after it. gmf must carry the arc-second North, West, DeltaLatI and DeltaLonI and the
        /// NumberLat and NumberLong counts.
        /// </summary>
        internal static List<Point3d> CreateGrid(string fileName, Point2d minPoint, Point2d maxPoint, GeoidModelFile gmf)
        {
            List<Point3d> result = new List<Point3d>();

            FileInfo fileInfo = new FileInfo(fileName);
            using StreamReader sr = new StreamReader(fileInfo.OpenRead());

            bool bEndHeads = false;
            // Advances to the line after end_of_head; if the marker is absent, the stream ends and
            // no points are returned.
            while (!sr.EndOfStream && !bEndHeads)
            {
                string field = sr.ReadLine();
                if (field.StartsWith("end_of_head"))
                {
                    bEndHeads = true;
                    break;
                }
            }

            int urXAS = GeoidModelLibrary.DecimalToArcSecond(maxPoint.Y);
            int urYAS = GeoidModelLibrary.DecimalToArcSecond(maxPoint.X);
            int llXAS = GeoidModelLibrary.DecimalToArcSecond(minPoint.Y);
            int llYAS = GeoidModelLibrary.DecimalToArcSecond(minPoint.X);

            // Rows lie north to south, so rows to skip are counted from North down to the window's
            // north edge, less one to keep a node beyond it. With North - urXAS = 18000 and
            // DeltaLatI 3600, 18000 / 3600 - 1 = 4 rows are skipped. Integer division truncates,
            // and the result never drops below 0.
            int skipLat = Math.Max((gmf.North - urXAS) / gmf.DeltaLatI - 1, 0);
            // Columns to skip are counted the same way, from West to the window's west edge, using
            // the absolute distance.
            int skipLon = Math.Max(Math.Abs(llYAS - gmf.West) / gmf.DeltaLonI - 1, 0);

            // This first read is data row 0; after the loop, line holds row skipLat.
            string line = sr.ReadLine();
            for (int i = 0; i < skipLat; i++)
            {
                line = sr.ReadLine();
            }

            // Columns and rows to read span the window plus 4 nodes, at least 2. They are capped
            // at what the header says remains after the skipped rows and columns.
            int countx = (urYAS - llYAS) / gmf.DeltaLonI + 4;
            int county = (urXAS - llXAS) / gmf.DeltaLatI + 4 ;
            county = county < 2 ? 2 : county;
            countx = countx < 2 ? 2 : countx;
            county = Math.Min(county, gmf.NumberLat - skipLat );
            countx = Math.Min(countx, gmf.NumberLong - skipLon );
            for (int j = 0; j < county; j++)
            {
                if (line == null)
                {
                    break;
                }
                line = line.Trim();
                // Collapsing whitespace runs lets Split(' ') yield one token per value.
                line = System.Text.RegularExpressions.Regex.Replace(line, @"\s+", " ");
                string[] subFields = line.Split(' ');
                int latAs = gmf.North - (skipLat + j) * gmf.DeltaLatI;
                for (int ii = 0; ii < countx; ii++)
                {
                    // Rows shorter than needed simply give fewer points, and a value that fails to
                    // parse is logged and skipped, so the list can hold fewer than countx * county
                    // points.
                    if (subFields.Length > skipLon + ii)
                    {
                        try
                        {
                            int lonAs = gmf.West + (skipLon + ii) * gmf.DeltaLonI;
                            double Z = Convert.ToDouble(subFields[skipLon + ii], CultureInfo.InvariantCulture);

                            // Arc seconds divided by 3600 give degrees; X is longitude, Y
                            // latitude, and Z the file value.
                            Point3d p3 = new Point3d(lonAs / 3600.0, latAs / 3600.0, Z);
                            result.Add(p3);
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLine(ex.Message);
                        }

                    }
                }
                line = sr.ReadLine();
            }
            sr.Close();

            return result;
        }
        /// <summary>
        /// Same extraction as CreateGrid, but in floating-point degrees from gmf.MinPoint,
        /// MaxPoint, DeltaLat and DeltaLon. There is no margin row before the window and no cap
        /// from NumberLat or NumberLong.
        /// </summary>
        internal static List<Point3d> CreateGridx2(string fileName, Point2d minPoint, Point2d maxPoint, GeoidModelFile gmf)
        {
            List<Point3d> result = new List<Point3d>();

            FileInfo fileInfo = new FileInfo(fileName);
            using StreamReader sr = new StreamReader(fileInfo.OpenRead());

            //north-west node and steps, in degrees, from the header
            double westLon = gmf.MinPoint[1], northLat = gmf.MaxPoint[0], deltaLat = gmf.DeltaLat, deltaLon = gmf.DeltaLon;

            while (!sr.EndOfStream)
            {
                string field = sr.ReadLine();
                if (field.StartsWith("end_of_head"))
                {
                    break;
                }
            }

            // Row and column skips are floored, so the first row kept is at or north of the
            // window's top and the first column at or west of its left edge.
            double skipLat = Math.Floor((northLat - maxPoint.Y ) / deltaLat);
            double skipLon = Math.Abs(minPoint.X - westLon) / deltaLon;

            double skipLons = Math.Floor(skipLon);

            string line = sr.ReadLine();
            for (int i = 0; i < skipLat; i++)
            {
                line = sr.ReadLine();
            }

            // Counts reach the first node at or beyond the far edge. Example: west 0, deltaLon 0.5
            // and minPoint.X 1.2 give skipLons 2 and a first column at 1.0; with maxPoint.X 2.1,
            // ceil(1.1 / 0.5) + 1 = 4 columns, at 1.0, 1.5, 2.0 and 2.5.
            double countx = Math.Ceiling((maxPoint.X - (westLon + skipLons * deltaLon)) / deltaLon) + 1;
            double county = Math.Ceiling((northLat - skipLat * deltaLat - minPoint.Y) / deltaLat) + 1;
            county = county < 2 ? 2 : county;
            countx = countx < 2 ? 2 : countx;

            for (int j = 0; j < county; j++)
            {
                if (line == null)
                {
                    break;
                }
                line = line.Trim();
                line = System.Text.RegularExpressions.Regex.Replace(line, @"\s+", " ");
                string[] subFields = line.Split(' ');
                double lat = northLat - (skipLat + j) * deltaLat;
                for (int ii = 0; ii < countx; ii++)
                {
                    try
                    {
                        double lon = westLon + (skipLons + ii) * deltaLon;
                        // An index past the row's end throws; the exception is logged and that
                        // node is skipped.
                        double Z = Convert.ToDouble(subFields[(int)skipLons + ii], CultureInfo.InvariantCulture);

                        Point3d p3 = new Point3d(lon, lat, Z);
                        result.Add(p3);
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLine(ex.Message);
                    }
                }
                line = sr.ReadLine();
            }
            sr.Close();

            return result;
        }
    }
}
