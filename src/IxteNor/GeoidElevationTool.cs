/*
 * Computes the vertical shift between two geoid models at drawing points. SetupTransformation must
 * run first: it builds the projection from the drawing's system to lat/long and the conversion
 * factor from metres. It then converts the four corners of the drawing's extents to lat/long and
 * reads from each model only the grid covering that box. GetElevationDelta then converts a point
 * the same way, interpolates each model's undulation in its grid and returns the difference in
 * drawing units.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;

namespace IxteNor
{
    public class GeoidElevationTool
    {
        public enum VerticalDatumInterpolation { Bilinear = 0, Inverse = 1 }

        //grid points sorted by X then Y, as Utils.GetGeoidGridCell takes them; null for the ellipsoid
        private record GeoidGrid(List<Point3d> Points, int WidthX, int HeightY, int Interpolation, bool IsOsgm);

        private CoordinateReferenceSystemTransformation _toLatLong;
        private CoordinateReferenceSystemTransformation _toNationalGrid;
        private GeoidGrid _source, _target;
        private double _metresPerUnit = 1.0;

        //the lat/long system on the datum of cs
        public string GetDatumCS(CoordinateReferenceSystemDefinition cs)
        {
            // Loads every definition in every category and returns the first one measured in
            // degrees whose datum description matches that of cs. Datums are compared by
            // description, not by id, and the result is null when there is no match.
            return CategoryDefinition.LoadAll().SelectMany(c => c.AllIds).Select(CoordinateReferenceSystemDefinition.Load)
                .FirstOrDefault(d => d.UnitCode == UnitCode.Degree && d.Datum.Description == cs.Datum.Description)?.Id;
        }

        public void SetupTransformation(GeoidModelFile source, GeoidModelFile target, Extents3d extents, UnitCode unit, int sourceInterpolation, int targetInterpolation)
        {
            string cs = Application.GetSystemVariable("CGEOCS").ToString();
            _toLatLong = Utils.CSLoad(cs, GetDatumCS(CoordinateReferenceSystemDefinition.Load(cs)));
            // Always built, even though only OSGM grids use it.
            _toNationalGrid = Utils.CSLoad("LL84", "OSGB1936.NationalGrid");
            // Foot and USSurveyFoot both use 1200/3937 ≈ 0.3048006 m, InternationalFoot uses
            // 0.3048 m, and any other unit is taken as metres.
            _metresPerUnit = unit is UnitCode.Foot or UnitCode.USSurveyFoot ? 1200.0 / 3937.0 : unit == UnitCode.InternationalFoot ? 0.3048 : 1.0;

            Point3d min = extents.MinPoint, max = extents.MaxPoint;
            // All four corners are projected because a rectangle in drawing coordinates is not a
            // rectangle in lat/long, and the bounding box of the projected corners covers the
            // whole drawing.
            List<Point2d> corners = new[] { min, max, new Point3d(min.X, max.Y, 0), new Point3d(max.X, min.Y, 0) }.Select(ToLLPoint2d).ToList();
            Point2d minLL = new Point2d(corners.Min(p => p.X), corners.Min(p => p.Y));
            Point2d maxLL = new Point2d(corners.Max(p => p.X), corners.Max(p => p.Y));
            _source = ReadGrid(source, minLL, maxLL, sourceInterpolation);
            _target = ReadGrid(target, minLL, maxLL, targetInterpolation);
        }

        private static GeoidGrid ReadGrid(GeoidModelFile gmf, Point2d minLL, Point2d maxLL, int interpolation)
        {
            if (gmf.GeoidModelType == ModelType.KEllipsoid)
            {
                return null;
            }
            bool isOsgm = gmf.GeoidModelType == ModelType.KOsgm;
            List<Point3d> points = isOsgm ? OsgmReader.CreateGrid(gmf.FileName, minLL, maxLL) : IsgReader.CreateGrid(gmf.FileName, minLL, maxLL, gmf);
            points = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            // WidthX receives the number of distinct Y values and HeightY the number of distinct X
            // values. For example, with X in {0,1,2} and Y in {0,1}, WidthX is 2 and HeightY is 3,
            // which is the length of each run of equal X.
            return new GeoidGrid(points, points.Select(p => p.Y).Distinct().Count(), points.Select(p => p.X).Distinct().Count(), interpolation, isOsgm);
        }

        //(0, 0, N_source - N_target) in the drawing's unit
        public Vector3d GetElevationDelta(Point3d pt)
        {
            Point2d ll = ToLLPoint2d(pt);
            // Example: a source undulation of 47.2 m against the ellipsoid (0) in a drawing in US
            // survey feet gives 47.2 / 0.3048006 ≈ 154.855.
            return new Vector3d(0, 0, (Undulation(_source, ll) - Undulation(_target, ll)) / _metresPerUnit);
        }

        private double Undulation(GeoidGrid grid, Point2d ll)
        {
            if (grid == null)
            {
                // The ellipsoid has no grid, so its undulation is 0 and the delta is the other
                // model's undulation alone.
                return 0.0;
            }
            if (grid.IsOsgm)
            {
                //OsgmReader gives its grid as (northing, easting) in metres
                double e = ll.X, n = ll.Y;
                _toNationalGrid.Transform(ref e, ref n);
                // The conversion returns easting and northing, which are swapped here to match the
                // grid's axis order.
                ll = new Point2d(n, e);
            }
            // A point outside the grid read at setup, such as one beyond the extents passed to
            // SetupTransformation, can produce no cell and throws.
            GeoidGridCell cell = Utils.GetGeoidGridCell(ll, grid.Points, grid.WidthX, grid.HeightY)
                ?? throw new InvalidOperationException($"Point ({ll.X}, {ll.Y}) is outside the geoid grid.");
            // Only the value 1 selects inverse distance; every other value, such as -1, falls
            // through to bilinear.
            return grid.Interpolation == (int)VerticalDatumInterpolation.Inverse ? cell.InverseDistance(ll) : cell.Bilinear(ll);
        }

        //X=lon, Y=lat
        public Point2d ToLLPoint2d(Point3d pt)
        {
            double x = pt.X, y = pt.Y;
            // Transform rewrites x and y in place, so the pair goes in as drawing coordinates and
            // comes out as lon and lat.
            _toLatLong.Transform(ref x, ref y);
            return new Point2d(x, y);
        }
    }
}
