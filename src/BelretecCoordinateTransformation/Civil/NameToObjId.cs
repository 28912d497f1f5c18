/*
 * Pairs a name with an ObjectId in two public, mutable fields that the constructor sets together.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace BelretecCoordinateTransformation.Civil
{
    class NameToObjId
    {
        public string Name;
        public ObjectId ObjId;

        public NameToObjId(string name, ObjectId idInput)
        {
            Name = name;
            ObjId = idInput;
        }
    }
}
