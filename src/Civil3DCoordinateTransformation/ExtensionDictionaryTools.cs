/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BelretecCoordinateTransformation
{    
    public class ExtensionDictionaryTools
    {
        public ExtensionDictionaryTools()
        {
        }        
    }
}
