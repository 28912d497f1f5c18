/*
 * Handles the OSGM geoid grid. ReadHeader fills a GeoidModelFile with fixed extents and spacing
 * without reading the file's contents. CreateGrid converts a longitude/latitude window to OSGB1936
 * National Grid and reads the matching lines of the comma-separated grid file. Its skip arithmetic
 * treats the file, after one header line, as rows of 701 nodes: one node per 1000 units of
 * transformed X and one row per 1000 units of transformed Y.
 */
using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
namespace IxteNor
{
    internal class OsgmReader
    {
        internal static bool ReadHeader(string fullName, ref GeoidModelFile gmf)
        {
            FileInfo fileInfo = new FileInfo(fullName);

            gmf.GeoidModelType = ModelType.KOsgm;
            gmf.FileName = fileInfo.FullName;
            gmf.ByteCount = 0;
            gmf.MinPoint = new double[2] { 49.8, -7.5 };
            gmf.MaxPoint = new double[2] { 61.0, 2.24 };
            gmf.LittleEndian = true;
            gmf.DeltaLat = 1000;
            gmf.DeltaLon = 1000;
            // These edges are the MinPoint and MaxPoint degrees times 3600: 61.0 and 49.8 give
            // 219600 and 179280, and 2.24 and -7.5 give 8064 and -27000.
            gmf.North = 219600;
            gmf.South = 179280;
            gmf.East = 8064;
            gmf.West = -27000;
            gmf.DeltaLatI = 1000;
            gmf.DeltaLonI = 1000;
            gmf.DisplayName = "Ordnance Survey Geoid Model 2015";
            gmf.NumberLat = 0;
            gmf.NumberLong = 0;
            return true;
        }
        internal static List<Point3d> CreateGrid(string fileName, Point2d minPoint, Point2d maxPoint)
        {
            List<Point3d> pointsInput = new List<Point3d>();

            CoordinateReferenceSystemTransformation toNationalGrid = Utils.CSLoad("LL84", "OSGB1936.NationalGrid");
            CoordinateReferenceSystemTransformation toLatLong = Utils.CSLoad("OSGB1936.NationalGrid", "LL84");

            double x1 = minPoint.X, y1 = minPoint.Y;
            toNationalGrid.Transform(ref x1, ref y1);
            Point2d ll = new Point2d(x1, y1);

            double x2 = maxPoint.X, y2 = maxPoint.Y;
            toNationalGrid.Transform(ref x2, ref y2);
            Point2d ur = new Point2d(x2, y2);

            //To Calculate Position in OSGM File
            double skipLatN = Math.Floor(ll.X / 1000.0);
            // Lines to skip before the window: for ll at (350500, 120300), 350 + 120 * 701 = 84470
            // lines are skipped.
            double skipLonN = Math.Floor(ll.Y / 1000.0) * 701;
            skipLonN += skipLatN;

            // Each row reads the window's width in kilometre steps plus 3 nodes, at least 2, and
            // the row count is worked out the same way.
            double countX = Math.Floor((ur.X - ll.X) / 1000.0) + 3;
            double countY = Math.Floor((ur.Y - ll.Y) / 1000.0) + 3;
            if (countY < 2.0)
            {
                countY = 2.0;
            }
            if (countX < 2.0)
            {
                countX = 2.0;
            }

            FileInfo fileInfo = new FileInfo(fileName);
            using (StreamReader sr = new StreamReader(fileInfo.OpenRead()))
            {
                // Drops the single header line before skipping to the first wanted node.
                sr.ReadLine();
                for (int i = 0; i < skipLonN; i++)
                {
                    sr.ReadLine();
                }
                for (int jj = 0; jj < countY; jj++)
                {
                    for (int j = 0; j < countX; j++)
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        Utils.WriteLine(line);
                        string[] fields = line.Split(',');
                        //Easting,Northing, pos ; 0(EPSG:27700), 1(Cartetian : Easting, metre), 2 (Cartetian: Northing, metre), 3 (Ellipsoidal&GEOID), 4, (Ellipsoidal&GEOID), 5 (height ,metre)
                        x1 = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
                        y1 = Convert.ToDouble(fields[2], CultureInfo.InvariantCulture);
                        toNationalGrid.Transform(ref x1, ref y1);
                        // Points are stored as (fields[2], fields[1], height from fields[5]), that
                        // is, with the two coordinate columns swapped.
                        Point3d p3 = new Point3d(Convert.ToDouble(fields[2], CultureInfo.InvariantCulture), Convert.ToDouble(fields[1], CultureInfo.InvariantCulture), Convert.ToDouble(fields[5], CultureInfo.InvariantCulture));
                        pointsInput.Add(p3);
                    }
                    // Skips the rest of the 701-node row, so the next read starts at the same
                    // column one row further on.
                    for (int kk = 0; kk < 701d - countX; kk++)
                    {
                        sr.ReadLine();
                    }
                }
            }
            // Reversal puts the last-read row first, with its nodes in reverse order.
            pointsInput.Reverse();
            return pointsInput;
        }
    }
}
