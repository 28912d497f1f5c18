using Autodesk.AutoCAD.DatabaseServices;

namespace BelretecCoordinateTransformation.Civil
{
    class NameToObjId
    {
        public string Name;
        public ObjectId ObjId;

        public NameToObjId(string name1, ObjectId idInput)
        {
            Name = name1;
            ObjId = idInput;
        }
    }
}
