// Stand-in for the Autodesk host API (Autodesk.AutoCAD.Colors): only the members this project calls.
namespace Autodesk.AutoCAD.Colors
{
    // Types of LayerTableRecord.Color and .Transparency; the project only copies them from one layer to another.
    public class Color { }

    /// <summary>
    /// This is empty here, whereas AutoCAD's Transparency carries an alpha value.
    /// </summary>
    public struct Transparency { }
}
