// Stand-in for the Autodesk host API (Autodesk.AutoCAD.Runtime): only the members this project calls.
namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public class Exception : System.Exception
    {
        /// <summary>
        /// Holds no ErrorStatus, unlike AutoCAD's.
        /// </summary>
        public Exception(string message) : base(message) { }
    }
}
