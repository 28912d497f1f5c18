/*
 * Builds one HTML page from the results that CoordinateTransformation keeps in static members,
 * reached through the using static import, and saves it to the temp folder, returning the file
 * path. FormatResults writes a header with the coordinate systems and, depending on the flag, the
 * vertical models or the vertical scale. It then passes each section to Table, which drops any
 * section that has no rows, and Text formats each cell value. The file name is fixed, so each run
 * overwrites the previous report.
 */
using System.IO;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using static BelretecCoordinateTransformation.CoordinateTransformation;

namespace BelretecCoordinateTransformation;

/// <summary>
/// Writes the HTML report of a transformation run.
/// </summary>
internal static class ResultsWriter
{
    internal static string FormatResults(TransformFlag flag)
    {
        var html = new StringBuilder($"<html><head><meta charset=\"utf-8\"><title>Coordinate Transformation Results</title></head><body><h2>{flag} transformation</h2>");
        html.Append($"<p>Source coordinate system: {SourceCs}<br/>Target coordinate system: {TargetCs}");
        // With a null model the ?. yields null, and interpolating null prints nothing after the
        // label.
        if (flag == TransformFlag.VerticalDatum)
            html.Append($"<br/>Source vertical model: {SourceElevationModel?.DisplayName}<br/>Target vertical model: {TargetElevationModel?.DisplayName}");
        if (flag == TransformFlag.VerticalUnits)
            html.Append($"<br/>Vertical scale: {VerticalScale}");
        html.Append("</p>");
        // A single note is written; the skipped entities themselves are not listed.
        if (_outsideLimits)
            html.Append("<p>Some entities exceed the transformation limits of the source coordinate system and were skipped.</p>");

        // Only this table is sorted, by class name; the other tables keep the order of their
        // collections.
        Table(html, "Results", ["Class", "Pass", "Fail", "Skipped", "Move", "Rotate", "Scale", "Automatic", "Not implemented"],
            ResultsCollection.OrderBy(r => r.ClassName).Select(r => new object[] { r.ClassName, r.Pass, r.Fail, r.SkipCount, r.Move, r.Rotate, r.Scale, r.Automatic, r.NotImplemented }));
        Table(html, "Points", ["Point", "Original location", "New location"],
            PointLocations.Values.Select(p => new object[] { p.Name, p.OrgLocation, p.NewLocation }));
        // A Projection run reports AlignmentLocations under "Alignments", and any other flag
        // reports ProfileLocations under "Profiles". Each PI point becomes one row, prefixed by
        // the name of its owner.
        Table(html, flag == TransformFlag.Projection ? "Alignments" : "Profiles", ["Name", "Point", "Original station", "Original location", "New station", "New location"],
            (flag == TransformFlag.Projection ? AlignmentLocations : ProfileLocations).Values.SelectMany(a => a.PiList.Select(p => new object[] { a.Name, p.Name, p.OrgStation, p.OrgLocation, p.NewStation, p.NewLocation })));
        Table(html, "Surfaces", ["Surface", "Triangles", "Original area", "New area", "Original extents", "New extents"],
            SurfaceLocations.Values.Select(s => new object[] { s.Name, s.TriangleCount, s.OrgArea, s.NewArea, s.OrgExtents3d, s.NewExtents3d }));
        // Flattens three levels, alignment, adjusted entity and segment value, into one row per
        // segment value, repeating the alignment key and entity data on each row.
        Table(html, "Alignment adjustments", ["Alignment", "Entity", "Constraint", "Start station", "End station", "Parameter", "Original", "New", "Set"],
            AlignmentAdjustParameters.SelectMany(a => a.Value.AlignmentAdjustParameters.SelectMany(e => e.alignmentEntitySegmentSetValues.Select(v => new object[]
                { a.Key, e.alignmentEntityTypeName, e.constraintTypeName, e.StartStation, e.EndStation, v.segmentTypeName, v.orgValue, v.newValue, v.setOK }))));
        Table(html, "Profile adjustments", ["Alignment", "Profile", "Parameter", "Start station", "End station", "Original", "New"],
            AlignmentAdjustParameters.SelectMany(a => a.Value.ProfileAdjustParameters.SelectMany(p => p.Value.Select(e => new object[]
                { a.Key, p.Key, e.ParameterName, e.StartStation, e.EndStation, e.FromValue, e.ToValue }))));
        Table(html, "Alignments whose connections are broken", ["Alignment"], AlignmentAdjustParameters.Where(a => a.Value.IsAlignmentBroken).Select(a => new object[] { a.Key }));
        Table(html, "Alignments copied to site", ["Alignment", "Site"], AlignmentsCopyToSite.Select(a => new object[] { a.Key, a.Value }));
        // These sections pass no object rows, only ready-made HTML rows, so they appear only when
        // the string is not empty.
        Table(html, "Skipped xrefs", ["Xref"], [], SkippedXrefs);
        Table(html, "Skipped data references", ["Data reference"], [], SkippedDrefs);

        string fullPath = Path.Combine(Path.GetTempPath(), "CoordinateTransformationResults.html");
        File.WriteAllText(fullPath, html.Append("</body></html>").ToString());
        return fullPath;
    }

    // A table of the rows; rawRows are rows the data already carries as HTML.
    private static void Table(StringBuilder html, string title, string[] head, IEnumerable<object[]> rows, string rawRows = "")
    {
        // The rows are built before anything is written so that their count can decide whether the
        // section appears at all.
        var cells = rows.Select(r => "<tr><td>" + string.Join("</td><td>", r.Select(Text)) + "</td></tr>").ToList();
        // For example, a run with no surfaces writes no "Surfaces" heading or empty table.
        if (cells.Count == 0 && string.IsNullOrEmpty(rawRows))
            return;
        html.Append($"<h3>{title}</h3><table border=\"1\"><tr><th>{string.Join("</th><th>", head)}</th></tr>{string.Concat(cells)}{rawRows}</table>");
    }

    /// <summary>
    /// Formats cells with the current culture: 12.3 becomes "12.3000", Point3d(1, 2, 3) becomes
    /// "1.0000, 2.0000, 3.0000", and extents become the min point and max point on two lines. Null
    /// gives null, which string.Join writes as an empty cell.
    /// </summary>
    private static string Text(object value) => value switch
    {
        double d when d == double.MinValue => "", // station not set
        double d => d.ToString("F4"),
        Point3d p => $"{p.X:F4}, {p.Y:F4}, {p.Z:F4}",
        Extents3d e => Text(e.MinPoint) + "<br/>" + Text(e.MaxPoint),
        _ => value?.ToString()
    };
}
