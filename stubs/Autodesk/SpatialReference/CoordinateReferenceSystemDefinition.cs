// Stand-in for the Autodesk host API (Autodesk.Infrastructure.SpatialReferenceMgd): only the members this project calls; the math is ProjNET's.
using System.Text.RegularExpressions;
using ProjNet.CoordinateSystems;

namespace Autodesk.Infrastructure.SpatialReferenceMgd
{
    // Foot is the US survey foot of a coordinate system; Degree is the unit of the lat/long systems.
    public enum UnitCode { Meter, Foot, InternationalFoot, USSurveyFoot, FOOT, Degree }

    public class DatumDefinition
    {
        internal DatumDefinition(string description) { Description = description; }
        public string Description { get; }
    }

    public class CoordinateReferenceSystemDefinition
    {
        private const string Wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"World Geodetic System 1984\",SPHEROID[\"WGS 84\",6378137,298.257223563],TOWGS84[0,0,0,0,0,0,0]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";
        private const string Nad83 = "GEOGCS[\"NAD83\",DATUM[\"North American Datum 1983\",SPHEROID[\"GRS 1980\",6378137,298.257222101],TOWGS84[0,0,0,0,0,0,0]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";
        private const string Osgb36 = "GEOGCS[\"OSGB 1936\",DATUM[\"Ordnance Survey of Great Britain 1936\",SPHEROID[\"Airy 1830\",6377563.396,299.3249646],TOWGS84[446.448,-125.157,542.06,0.15,0.247,0.842,-20.489]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";

        // The catalog: code, description, category, unit, useful range (MinX, MinY, MaxX, MaxY in the system's units), WKT.
        private static readonly Dictionary<string, CoordinateReferenceSystemDefinition> Catalog = new[]
        {
            new CoordinateReferenceSystemDefinition("LL84", "WGS84 datum, Latitude-Longitude; Degrees", "Lat Longs", UnitCode.Degree, -180, -90, 180, 90, Wgs84),
            new("LL83", "NAD83 datum, Latitude-Longitude; Degrees", "Lat Longs", UnitCode.Degree, -173, 14, -47, 87, Nad83),
            new("OSGB1936.LL", "OSGB1936 datum, Latitude-Longitude; Degrees", "Lat Longs", UnitCode.Degree, -9, 49.75, 2, 61, Osgb36),
            new("OSGB1936.NationalGrid", "British National Grid", "UK", UnitCode.Meter, 0, 0, 700000, 1250000,
                Projected("OSGB 1936 / British National Grid", Osgb36, "Transverse_Mercator", "\"metre\",1",
                    "latitude_of_origin=49,central_meridian=-2,scale_factor=0.9996012717,false_easting=400000,false_northing=-100000")),
            new("UTM84-33N", "UTM with WGS84 datum, Zone 33, Northern Hemisphere", "UTM, WGS84 Datum", UnitCode.Meter, 166000, 0, 834000, 9330000,
                Projected("WGS 84 / UTM zone 33N", Wgs84, "Transverse_Mercator", "\"metre\",1",
                    "latitude_of_origin=0,central_meridian=15,scale_factor=0.9996,false_easting=500000,false_northing=0")),
            new("CA83-VIF", "NAD83 California State Planes, Zone VI, US Foot", "USA, California", UnitCode.Foot, 5976000, 1772000, 7126000, 2342000,
                Projected("NAD83 / California zone 6 (ftUS)", Nad83, "Lambert_Conformal_Conic_2SP", "\"US survey foot\",0.304800609601219",
                    "standard_parallel_1=33.8833333333333,standard_parallel_2=32.7833333333333,latitude_of_origin=32.1666666666667,central_meridian=-116.25,false_easting=6561666.667,false_northing=1640416.667")),
            new("AZ83-CIF", "NAD83 Arizona State Planes, Central Zone, International Foot", "USA, Arizona", UnitCode.InternationalFoot, 252000, 120000, 1161000, 2191000,
                Projected("NAD83 / Arizona Central (ft)", Nad83, "Transverse_Mercator", "\"foot\",0.3048",
                    "latitude_of_origin=31,central_meridian=-111.916666666667,scale_factor=0.9999,false_easting=700000,false_northing=0")),
        }.ToDictionary(d => d.Id, StringComparer.OrdinalIgnoreCase);

        private CoordinateReferenceSystemDefinition(string id, string description, string category, UnitCode unit,
            double minX, double minY, double maxX, double maxY, string wkt)
        {
            (Id, Description, Category, UnitCode, MinX, MinY, MaxX, MaxY) = (id, description, category, unit, minX, minY, maxX, maxY);
            CoordinateSystem = new CoordinateSystemFactory().CreateFromWkt(wkt);
            Datum = new DatumDefinition(((HorizontalCoordinateSystem)CoordinateSystem).HorizontalDatum.Name);
        }

        private static string Projected(string name, string geographic, string projection, string unit, string parameters) =>
            $"PROJCS[\"{name}\",{geographic},PROJECTION[\"{projection}\"],{Regex.Replace(parameters, @"(\w+)=([-\d.]+)", "PARAMETER[\"$1\",$2]")},UNIT[{unit}]]";

        internal static IEnumerable<CoordinateReferenceSystemDefinition> All => Catalog.Values;
        internal string Category { get; }
        internal CoordinateSystem CoordinateSystem { get; }

        public string Id { get; }
        public string Description { get; }
        public UnitCode UnitCode { get; }
        public DatumDefinition Datum { get; }
        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }

        /// <summary>
        /// Only the seven catalog codes resolve, matched without regard to case. Any other code,
        /// null included, throws ArgumentException. Civil 3D loads codes from its full coordinate
        /// system library.
        /// </summary>
        public static CoordinateReferenceSystemDefinition Load(string code) =>
            Catalog.TryGetValue(code ?? "", out var definition) ? definition : throw new ArgumentException($"Unknown coordinate system code: {code}");
    }

    public static class CoordinateReferenceSystemUtil
    {
        public static CoordinateReferenceSystemDefinition GetCoordinateReferenceSystem(string code) => CoordinateReferenceSystemDefinition.Load(code);
    }

    public class CategoryDefinition
    {
        private CategoryDefinition(string id, List<string> allIds) { Id = id; AllIds = allIds; }
        public string Id { get; }
        public IEnumerable<string> AllIds { get; }

        /// <summary>
        /// Categories come only from the catalog entries, grouped by their category text, so each
        /// category holds just the codes listed there. An id that matches no category makes First
        /// throw in Load.
        /// </summary>
        public static IEnumerable<CategoryDefinition> LoadAll() =>
            CoordinateReferenceSystemDefinition.All.GroupBy(d => d.Category).Select(g => new CategoryDefinition(g.Key, g.Select(d => d.Id).ToList())).ToList();

        public static CategoryDefinition Load(string id) => LoadAll().First(c => c.Id == id);
    }
}
