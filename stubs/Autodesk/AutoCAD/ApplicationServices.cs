// Stand-in for the Autodesk host API (Autodesk.AutoCAD.ApplicationServices, .Core): only the members this project calls.
using System.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal Document(Database database) { Database = database; }
        public Database Database { get; }
        public Editor Editor { get; } = new();
        public DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;
        /// <summary>
        /// The returned lock does nothing when disposed, unlike AutoCAD, where the lock holds the
        /// document until it is disposed.
        /// </summary>
        public DocumentLock LockDocument() => new();
    }

    public class DocumentLock : IDisposable
    {
        internal DocumentLock() { }
        public void Dispose() { }
    }

    public class DocumentCollection
    {
        private readonly List<Document> documents = [];

        internal DocumentCollection() { }

        public Document MdiActiveDocument { get; private set; }
        public Document CurrentDocument => MdiActiveDocument;
        public Document GetDocument(Database db) => documents.FirstOrDefault(d => d.Database == db);

        public Document Open(Database db)
        {
            var doc = new Document(db);
            documents.Add(doc);
            MdiActiveDocument = doc;
            HostApplicationServices.WorkingDatabase = db;
            return doc;
        }
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
        public static void InvokeHelp(string helpFile, string topic) { }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> variables = new(StringComparer.OrdinalIgnoreCase) { ["QAFLAGS"] = (short)0 };

        public static DocumentCollection DocumentManager { get; } = new();

        private static GeoLocationData GeoData =>
            DocumentManager.MdiActiveDocument is { } doc ? doc.Database.Get(doc.Database.GeoDataObject) as GeoLocationData : null;

        /// <summary>
        /// A name that was never set gives null in this stub, unlike AutoCAD, which throws for an
        /// unknown system variable.
        /// </summary>
        public static object GetSystemVariable(string name) =>
            name.Equals("CGEOCS", StringComparison.OrdinalIgnoreCase) ? GeoData?.CoordinateSystem ?? "" : variables.GetValueOrDefault(name);

        public static void SetSystemVariable(string name, object value)
        {
            if (!name.Equals("CGEOCS", StringComparison.OrdinalIgnoreCase)) variables[name] = value;
            else if (GeoData is { } geoData) geoData.CoordinateSystem = (string)value;
        }

        // The host shows the window; the stand-in does not.
        public static void ShowModalWindow(Window window) { }
        public static void ShowModalWindow(Window owner, Window window, bool persistSizeAndPosition) { }
    }
}
