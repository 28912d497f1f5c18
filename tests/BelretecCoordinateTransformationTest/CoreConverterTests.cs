/*
 * Checks two helpers in isolation: DoubleConverter, plugged into System.Text.Json options, and
 * CivilUtils.GetTransform3D, whose matrix is checked by transforming the extents' minimum point
 * under the vertical-units settings.
 */
using System.Text.Json;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BelretecCoordinateTransformation;
using BelretecCoordinateTransformation.Civil;
using Xunit;

namespace BelretecCoordinateTransformationTest;

[Collection("Drawing")]
public class CoreConverterTests
{
    [Fact]
    public void DoubleConverterRoundsAndKeepsTheStationInitValue()
    {
        var options = new JsonSerializerOptions { Converters = { new DoubleConverter() } };
        // Nine decimals go in and eight come out: the last digit is dropped when writing.
        Assert.Equal("1.23456789", JsonSerializer.Serialize(1.234567891, options));
        // The test asserts that -double.MaxValue reads back exactly after being written with the
        // same options.
        Assert.Equal(-double.MaxValue, JsonSerializer.Deserialize<double>(JsonSerializer.Serialize(-double.MaxValue, options), options));
    }

    [Fact]
    public void BuildTransformKeepsTheBasePointWhereTheTransformationSendsIt()
    {
        // Both values are static and stay set for later tests in the collection.
        CTSettings.TransformFlag = TransformFlag.VerticalUnits;
        CoordinateTransformation.VerticalScale = 2;
        var extents = new Extents3d(new Point3d(0, 0, 1), new Point3d(10, 10, 3));
        var moved = extents.MinPoint.TransformBy(CivilUtils.GetTransform3D(extents));
        // With a vertical scale of 2 the minimum point (0, 0, 1) goes to (0, 0, 2): Z doubles, X
        // and Y stay.
        Assert.True(moved.EqualsEx(new Point3d(0, 0, 2)));
    }
}
