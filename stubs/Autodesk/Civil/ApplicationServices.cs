// Stand-in for the Autodesk host API (Autodesk.Civil.ApplicationServices): only the members this project calls.
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument =>
            AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument is { } doc ? CivilDocument.GetCivilDocument(doc.Database) : null;
    }

    // One per drawing; lists the drawing's Civil objects by type.
    public class CivilDocument
    {
        private static readonly ConditionalWeakTable<Database, CivilDocument> documents = [];

        private CivilDocument(Database database)
        {
            Database = database;
            CogoPoints = new CogoPointCollection(database);
        }

        internal Database Database { get; }
        public CogoPointCollection CogoPoints { get; }
        public SettingsRoot Settings { get; } = new();

        public static CivilDocument GetCivilDocument(Database database) => documents.GetValue(database, db => new CivilDocument(db));

        public ObjectIdCollection GetAlignmentIds() => Ids(Database, o => o is Alignment);
        public ObjectIdCollection GetSurfaceIds() => Ids(Database, o => o is DatabaseServices.Surface);

        internal static ObjectIdCollection Ids(Database database, Func<DBObject, bool> match)
        {
            var ids = new ObjectIdCollection();
            foreach (var o in database.Objects.Where(o => !o.IsErased && match(o)).ToList()) ids.Add(o.ObjectId);
            return ids;
        }

        internal static ObjectId AppendToModelSpace(Database database, AutoCAD.DatabaseServices.Entity entity) =>
            ((BlockTableRecord)database.Get(((BlockTable)database.Get(database.BlockTableId))[BlockTableRecord.ModelSpace])).AppendEntity(entity);
    }

    public class CogoPointCollection
    {
        private readonly Database database;
        /// <summary>
        /// Add ignores useNextPointNumSetting and always numbers one past the highest point number.
        /// Civil 3D uses the drawing's point numbering settings when that flag is true.
        /// </summary>
        internal CogoPointCollection(Database database) { this.database = database; }

        // Adds a point in model space with the next free point number.
        public ObjectId Add(Point3d location, bool useNextPointNumSetting) => CivilDocument.AppendToModelSpace(database, new CogoPoint
        {
            Location = location,
            PointNumber = database.Objects.OfType<CogoPoint>().Where(p => !p.IsErased).Select(p => p.PointNumber).DefaultIfEmpty(0u).Max() + 1
        });
    }
}
