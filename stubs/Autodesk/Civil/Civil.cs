// Stand-in for the Autodesk host API (Autodesk.Civil, .Internal, .DatabaseServices.Styles): only the members this project calls.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil
{
    public class CivilException : System.Exception
    {
        public CivilException(string message) : base(message) { }
    }
}

namespace Autodesk.Civil.Internal
{
    // Usage analytics: the stand-in records nothing.
    public class AdpWaypoint
    {
        public AdpWaypoint(string name) { }
        public void addAttribute(string name, string value) { }
        public void reached() { }
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public class ProfileViewStyle : DBObject { public GraphStyle GraphStyle { get; } = new(); }

    public class GraphStyle { public double VerticalExaggeration { get; set; } = 1; }
}
