/*
 * Builds a temporary geoid content folder and checks the model library, the ISG grid readers and
 * GeoidElevationTool against heights worked out by hand. Library writes four small model files
 * (two in ISG 1.0, one in ISG 2.0 with degree-minute-second coordinates and one OSGM15 data file),
 * points AECCCONTENT_DIR at the folder and loads the library. Setup then opens a fresh drawing in
 * a given coordinate system and prepares the tool between two library entries over a one-point
 * area, and the elevation tests check the Z of GetElevationDelta.
 */
using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using IxteNor;
using Xunit;

namespace BelretecCoordinateTransformationTest;

[Collection("Drawing")]
public class GeoidTests
{
    // ISG 1.0: lat 45..46, lon 10..11.5, 0.5 degree nodes, rows north to south.
    const string Isg1 = """
        begin_of_head ================================================
        model name : ISG1 Test
        reference  : GRS80
        lat min    =   45.000000
        lat max    =   46.000000
        lon min    =   10.000000
        lon max    =   11.500000
        delta lat  =    0.500000
        delta lon  =    0.500000
        nrows      =          3
        ncols      =          4
        nodata     =  -9999.0000
        ISG format =        1.0
        end_of_head ==================================================
           10.0   11.0   12.0   13.0
           20.0   22.0   24.0   26.0
           30.0   33.0   36.0   39.0
        """;

    // ISG 1.0, 10 m everywhere over lat 32..34, lon -118..-116 (California zone VI).
    const string IsgUs = """
        lat min    =   32.0
        lat max    =   34.0
        lon min    = -118.0
        lon max    = -116.0
        delta lat  =    1.0
        delta lon  =    1.0
        nrows      =      3
        ncols      =      3
        end_of_head ==================================================
        10.0 10.0 10.0
        10.0 10.0 10.0
        10.0 10.0 10.0
        """;

    // ISG 2.0 in dms: lat 45°30'..45°39', lon 10°00'..10°09', 1' nodes; row r (from north), column c: 1 + 0.1c + 0.01r.
    static string Isg2 => """
        begin_of_head ================================================
        model name     : ISG2 Test
        ref ellipsoid  : GRS80
        coord units    : dms
        lat min        =   45°30'00"
        lat max        =   45°39'00"
        lon min        =   10°00'00"
        lon max        =   10°09'00"
        delta lat      =    0°01'00"
        delta lon      =    0°01'00"
        nrows          =         10
        ncols          =         10
        nodata         =  -9999.0000
        ISG format     =        2.0
        end_of_head ==================================================

        """ + string.Join("\n", Enumerable.Range(0, 10).Select(r => string.Join(" ", Enumerable.Range(0, 10).Select(c => (1 + 0.1 * c + 0.01 * r).ToString("F2", CultureInfo.InvariantCulture)))));

    // OSGM15 data file: 8 rows of the 701-column 1 km grid, geoid height 50 m.
    static string Osgm => "Point_ID,ETRS89_Easting,ETRS89_Northing,ETRS89_OSGB36_EShift,ETRS89_OSGB36_NShift,ETRS89_ODN_HeightShift,Height_Datum_Flag\n"
        + string.Join("\n", Enumerable.Range(0, 8 * 701).Select(i => $"{i + 1},{i % 701 * 1000},{i / 701 * 1000},0,0,50.000,1"));

    /// <summary>
    /// The folder name holds the process id, so every call in one run rewrites the same files, and
    /// each call sets AECCCONTENT_DIR again because other tests change it.
    /// </summary>
    static Dictionary<string, GeoidModelFile> Library()
    {
        string content = Path.Combine(Path.GetTempPath(), $"GeoidTests-{Environment.ProcessId}");
        string models = Directory.CreateDirectory(Path.Combine(content, "Geoid Models")).FullName;
        File.WriteAllText(Path.Combine(models, "ISG1TEST.isg"), Isg1);
        File.WriteAllText(Path.Combine(models, "ISG2TEST.isg"), Isg2);
        File.WriteAllText(Path.Combine(models, "USTEST.isg"), IsgUs);
        File.WriteAllText(Path.Combine(models, "OSTN15_OSGM15_DataFile.txt"), Osgm);
        Environment.SetEnvironmentVariable("AECCCONTENT_DIR", content);
        return GeoidModelLibrary.GetGeoidLibrary();
    }

    /// <summary>
    /// The extents are the single point to be tested, and the same interpolation number is passed
    /// as both interpolation arguments. CGEOCS is set on the new drawing before SetupTransformation
    /// runs.
    /// </summary>
    static GeoidElevationTool Setup(string cs, string source, string target, int interpolation, UnitCode unit, Point3d at)
    {
        var library = Library();
        Application.DocumentManager.Open(new Database());
        Application.SetSystemVariable("CGEOCS", cs);
        var tool = new GeoidElevationTool();
        tool.SetupTransformation(library[source], library[target], new Extents3d(at, at), unit, interpolation, interpolation);
        return tool;
    }

    /// <summary>
    /// This is longitude 10.1, latitude 45.6 (x is longitude): two tenths into the ISG1 cell from
    /// 10 and 45.5 in each direction, and exactly on the ISG2 node at 10°06', 45°36'.
    /// </summary>
    static readonly Point3d BetweenNodes = new(10.1, 45.6, 0);

    [Fact]
    public void Library_ListsEllipsoidAndModelFiles()
    {
        var library = Library();
        Assert.Equal(ModelType.KEllipsoid, library["Ellipsoid"].GeoidModelType);
        // The Ellipsoid entry has no file name.
        Assert.Null(library["Ellipsoid"].FileName);
        (string name, ModelType type, double[] min, double[] max)[] expected =
        [
            ("ISG1TEST", ModelType.KIsg, [45, 10], [46, 11.5]),
            ("ISG2TEST", ModelType.KIsg2, [45.5, 10], [45.65, 10.15]),
            ("OSTN15_OSGM15_DataFile", ModelType.KOsgm, [49.8, -7.5], [61.0, 2.24]),
        ];
        // MinPoint and MaxPoint hold latitude first, then longitude, so ISG2's 45°39' and 10°09'
        // become 45.65 and 10.15.
        foreach (var (name, type, min, max) in expected)
        {
            var model = library[name];
            Assert.Equal(name, model.Name);
            Assert.True(File.Exists(model.FileName));
            Assert.Equal(type, model.GeoidModelType);
            Assert.Equal(min, model.MinPoint, (a, b) => Math.Abs(a - b) < 1e-9);
            Assert.Equal(max, model.MaxPoint, (a, b) => Math.Abs(a - b) < 1e-9);
        }
        // DisplayName comes from the model name header line, while Name is the file name without
        // its extension.
        Assert.Equal("ISG1 Test", library["ISG1TEST"].DisplayName);
    }

    [Fact]
    public void IsgReader_CreateGrid_ReadsSubArea()
    {
        var model = Library()["ISG2TEST"];
        var grid = IsgReader.CreateGrid(model.FileName, new Point2d(10 + 3 / 60.0, 45.5 + 3 / 60.0), new Point2d(10 + 4 / 60.0, 45.5 + 4 / 60.0), model);

        // one node of margin west and north, three south and east: lon 10°02'..10°06', lat 45°31'..45°35'
        Assert.Equal(25, grid.Count);
        // Five columns by five rows, 10°02'..10°06' and 45°31'..45°35', give the 25 nodes.
        Assert.Equal(10 + 2 / 60.0, grid.Min(p => p.X), 9);
        Assert.Equal(10 + 6 / 60.0, grid.Max(p => p.X), 9);
        Assert.Equal(45.5 + 1 / 60.0, grid.Min(p => p.Y), 9);
        Assert.Equal(45.5 + 5 / 60.0, grid.Max(p => p.Y), 9);
        // Node 10°03', 45°33' is column 3 and, counting from 45°39' in the north, row 6, so its
        // value is 1 + 0.3 + 0.06 = 1.36.
        Assert.Equal(1.36, grid.Single(p => Math.Abs(p.X - (10 + 3 / 60.0)) < 1e-9 && Math.Abs(p.Y - (45.5 + 3 / 60.0)) < 1e-9).Z, 9);

        // CreateGridx2 on the same area, under a culture whose decimal separator is a comma
        var culture = CultureInfo.CurrentCulture;
        // German formats use a comma as the decimal separator, so the values below show that
        // CreateGridx2 reads the file's point-separated numbers whatever the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            grid = IsgReader.CreateGridx2(model.FileName, new Point2d(10 + 3 / 60.0, 45.5 + 3 / 60.0), new Point2d(10 + 4 / 60.0, 45.5 + 4 / 60.0), model);
        }
        finally
        {
            // The culture is restored in finally so that a failure does not leave later tests in
            // the German culture.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(1.36, grid.Single(p => Math.Abs(p.X - (10 + 3 / 60.0)) < 1e-9 && Math.Abs(p.Y - (45.5 + 3 / 60.0)) < 1e-9).Z, 9);
        // Node 10°04', 45°34' is column 4, row 5: 1 + 0.4 + 0.05 = 1.45.
        Assert.Equal(1.45, grid.Single(p => Math.Abs(p.X - (10 + 4 / 60.0)) < 1e-9 && Math.Abs(p.Y - (45.5 + 4 / 60.0)) < 1e-9).Z, 9);

        // an area reaching south of the grid: the rows end with the file
        grid = IsgReader.CreateGridx2(model.FileName, new Point2d(10 + 3 / 60.0, 45.5 - 1 / 60.0), new Point2d(10 + 4 / 60.0, 45.5 + 1 / 60.0), model);
        // The area starts one minute below lat min 45°30', and the lowest latitude returned is the
        // southmost row, 45.5.
        Assert.Equal(45.5, grid.Min(p => p.Y), 9);
    }

    [Fact]
    public void ElevationDelta_Bilinear_ToEllipsoid()
    {
        // cell lon 10..10.5, lat 45.5..46 with 20, 22 (south) and 10, 11 (north); at 0.2, 0.2 of the cell:
        // south 20.4, north 10.2, so 20.4 + 0.2 * (10.2 - 20.4) = 18.36
        var tool = Setup("LL84", "ISG1TEST", "Ellipsoid", (int)GeoidElevationTool.VerticalDatumInterpolation.Bilinear, UnitCode.Degree, BetweenNodes);
        Assert.Equal(18.36, tool.GetElevationDelta(BetweenNodes).Z, 9);
    }

    [Fact]
    public void ElevationDelta_Inverse_ToEllipsoid()
    {
        // squared distances .02, .17, .17, .32 to 20, 22, 10, 11: (20/.02 + 32/.17 + 11/.32) / (1/.02 + 2/.17 + 1/.32) = 166275 / 8825
        var tool = Setup("LL84", "ISG1TEST", "Ellipsoid", (int)GeoidElevationTool.VerticalDatumInterpolation.Inverse, UnitCode.Degree, BetweenNodes);
        // The nearest node, 20, outweighs the others, so the result of about 18.84 lies above the
        // bilinear 18.36.
        Assert.Equal(166275.0 / 8825.0, tool.GetElevationDelta(BetweenNodes).Z, 9);
    }

    [Fact]
    public void ElevationDelta_BetweenTwoModels()
    {
        // ISG2TEST has a node at 10°06', 45°36' (row 3, column 6): 1.63
        var tool = Setup("LL84", "ISG1TEST", "ISG2TEST", 0, UnitCode.Degree, BetweenNodes);
        // Interpolation 0 gives the bilinear 18.36 from ISG1 here, and the delta is the source
        // height minus the target's node value.
        Assert.Equal(18.36 - 1.63, tool.GetElevationDelta(BetweenNodes).Z, 9);
    }

    [Fact]
    public void ElevationDelta_InDrawingUnit_USSurveyFeet()
    {
        // In California zone VI, in US survey feet, this point lies inside USTEST's latitudes
        // 32..34 and longitudes -118..-116.
        var pt = new Point3d(6400000, 1900000, 0);
        var tool = Setup("CA83-VIF", "USTEST", "Ellipsoid", 0, UnitCode.Foot, pt);
        // USTEST is 10 m everywhere, and a US survey foot is 1200/3937 m, so the result is 10 ×
        // 3937 / 1200, about 32.81 ft.
        Assert.Equal(10 * 3937 / 1200.0, tool.GetElevationDelta(pt).Z, 9);
    }

    [Fact]
    public void ElevationDelta_Osgm15()
    {
        var pt = new Point3d(3500, 3500, 0);
        var tool = Setup("OSGB1936.NationalGrid", "OSTN15_OSGM15_DataFile", "Ellipsoid", 0, UnitCode.Meter, pt);
        // The file covers eastings 0..700 000 and northings 0..7 000 in 1 000 m steps with every
        // height 50, so any point inside it gives 50.
        Assert.Equal(50.0, tool.GetElevationDelta(pt).Z, 9);

        // near the last row of the data file
        var north = new Point3d(3500, 6500, 0);
        tool = Setup("OSGB1936.NationalGrid", "OSTN15_OSGM15_DataFile", "Ellipsoid", 0, UnitCode.Meter, north);
        // A northing of 6500 lies between the last two rows, 6 000 and 7 000, so the lookup
        // reaches the file's final row.
        Assert.Equal(50.0, tool.GetElevationDelta(north).Z, 9);
    }

    [Fact]
    public void ElevationDelta_OffTheGrid_Throws()
    {
        var tool = Setup("LL84", "ISG1TEST", "Ellipsoid", 0, UnitCode.Degree, BetweenNodes);
        // Longitude 12 lies east of ISG1's 11.5 limit, and the tool throws instead of returning a
        // height.
        Assert.Throws<InvalidOperationException>(() => tool.GetElevationDelta(new Point3d(12.0, 45.6, 0)));
    }
}
