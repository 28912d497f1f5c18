/*
 * Interpolates a geoid undulation inside one grid cell from its four corners, bilinearly or by
 * inverse-distance weighting.
 */
using Autodesk.AutoCAD.Geometry;

namespace IxteNor
{
    //a grid cell: four corners with X=lon, Y=lat, Z=undulation, in any order
    public class GeoidGridCell
    {
        public Point3d[] Corners { get; }

        public GeoidGridCell(Point3d v1, Point3d v2, Point3d v3, Point3d v4)
        {
            Corners = [v1, v2, v3, v4];
        }

        public double Bilinear(Point2d pt)
        {
            double width = Corners.Max(c => c.X) - Corners.Min(c => c.X);
            double height = Corners.Max(c => c.Y) - Corners.Min(c => c.Y);
            // Each corner is weighted by (1 - |dx|/width)(1 - |dy|/height); at the cell centre
            // every weight is 0.25, so the result is the mean of the four Z values.
            return Corners.Sum(c => c.Z * (1 - Math.Abs(pt.X - c.X) / width) * (1 - Math.Abs(pt.Y - c.Y) / height));
        }

        //weights 1/d^2
        public double InverseDistance(Point2d pt)
        {
            double sum = 0, weights = 0;
            foreach (Point3d c in Corners)
            {
                double d2 = (pt.X - c.X) * (pt.X - c.X) + (pt.Y - c.Y) * (pt.Y - c.Y);
                // A point exactly on a corner returns that corner's value, so the division by zero
                // is never reached.
                if (d2 == 0)
                {
                    return c.Z;
                }
                sum += c.Z / d2;
                weights += 1 / d2;
            }
            return sum / weights;
        }
    }
}
