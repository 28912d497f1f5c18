// Stand-in for the Autodesk host API (Autodesk.AutoCAD.DatabaseServices): only the members this project calls.
using System.Collections;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum LineWeight { }

    public enum Poly3dType { SimplePoly }

    public struct Handle
    {
        internal Handle(long value) { Value = value; }
        public long Value { get; }
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        private readonly long handle;

        internal ObjectId(Database database, long handle) { Database = database; this.handle = handle; }

        public static ObjectId Null => default;
        public Database Database { get; }
        public bool IsValid => Database != null;
        public Handle Handle => new(handle);

        public DBObject GetObject(OpenMode mode) => GetObject(mode, false);
        /// <summary>
        /// Mode, openErased and any open transaction are ignored here, so erased objects open too.
        /// AutoCAD needs an active transaction and throws eWasErased unless openErased is true.
        /// </summary>
        public DBObject GetObject(OpenMode mode, bool openErased) =>
            IsValid ? Database.Get(this) : throw new Runtime.Exception("eNullObjectId");

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public bool Equals(ObjectId other) => Database == other.Database && handle == other.handle;
        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
        public override int GetHashCode() => handle.GetHashCode();
        public override string ToString() => $"({handle})";
    }

    public class DBObject : IDisposable
    {
        public ObjectId ObjectId { get; internal set; }
        public Database Database => ObjectId.Database;
        public bool IsErased { get; private set; }
        public ResultBuffer XData { get; set; }

        // Objects owned by this one that the database stores alongside it (e.g. polyline vertices).
        internal virtual IEnumerable<DBObject> SubObjects => [];

        internal DBObject Clone() => (DBObject)MemberwiseClone();

        /// <summary>
        /// Does nothing here, as objects have no read-only state. AutoCAD switches a read-opened
        /// object to write.
        /// </summary>
        public void UpgradeOpen() { }
        public void Erase() => IsErased = true;

        /// <summary>
        /// swapXdata and swapExtDicts are ignored in this stub. In AutoCAD they choose whether
        /// xdata and extension dictionaries swap too.
        /// </summary>
        public void SwapIdWith(ObjectId otherId, bool swapXdata, bool swapExtDicts)
        {
            var other = otherId.GetObject(OpenMode.ForWrite);
            var id = ObjectId;
            Database.Set(otherId, this);
            Database.Set(id, other);
            other.ObjectId = id;
            ObjectId = otherId;
        }

        public void Dispose() { }
    }

    public class Entity : DBObject
    {
        public string Layer { get; set; } = "0";

        public ObjectId LayerId =>
            Database == null ? ObjectId.Null : ((LayerTable)Database.Get(Database.LayerTableId))[Layer];

        public virtual Extents3d GeometricExtents
        {
            get
            {
                var extents = new Extents3d();
                foreach (var p in Points) extents.AddPoint(p);
                return extents.IsEmpty ? throw new Runtime.Exception("eInvalidExtents") : extents;
            }
        }

        // Every public Point3d property with a setter is a point of the entity.
        private IEnumerable<PropertyInfo> PointProperties =>
            GetType().GetProperties().Where(p => p.PropertyType == typeof(Point3d) && p.CanWrite);

        internal virtual IEnumerable<Point3d> Points => PointProperties.Select(p => (Point3d)p.GetValue(this)).ToList();

        public virtual void TransformBy(Matrix3d m)
        {
            foreach (var p in PointProperties) p.SetValue(this, ((Point3d)p.GetValue(this)).TransformBy(m));
        }
    }

    public struct Extents3d
    {
        private bool set;

        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; set = true; }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        internal bool IsEmpty => !set;

        public void AddPoint(Point3d p)
        {
            MinPoint = set ? new(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z)) : p;
            MaxPoint = set ? new(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z)) : p;
            set = true;
        }
    }

    public class Database
    {
        private readonly Dictionary<ObjectId, DBObject> objects = [];
        private long nextHandle;
        private readonly BlockTableRecord modelSpace = new();

        public Database()
        {
            TransactionManager = new TransactionManager(this);
            var blockTable = new BlockTable();
            BlockTableId = Add(blockTable);
            CurrentSpaceId = Add(modelSpace);
            blockTable.Records[BlockTableRecord.ModelSpace] = CurrentSpaceId;
            var layerTable = new LayerTable();
            LayerTableId = Add(layerTable);
            layerTable.Add(new LayerTableRecord { Name = "0" });
            RegAppTableId = Add(new RegAppTable());
            GeoDataObject = Add(new GeoLocationData());
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId GeoDataObject { get; }
        public ObjectId CurrentSpaceId { get; }
        public string Filename { get; set; } = "";

        private Extents3d Extents
        {
            get
            {
                var extents = new Extents3d();
                foreach (var entity in modelSpace.Select(id => (Entity)Get(id)).Where(e => e.Points.Any()))
                {
                    var box = entity.GeometricExtents;
                    extents.AddPoint(box.MinPoint);
                    extents.AddPoint(box.MaxPoint);
                }
                return extents;
            }
        }

        /// <summary>
        /// Computed from model space on each read here. AutoCAD returns the stored header value,
        /// which can be stale, and an empty drawing gives the origin here instead of AutoCAD's
        /// inverted 1E+20 bounds.
        /// </summary>
        public Point3d Extmin => Extents.MinPoint;
        public Point3d Extmax => Extents.MaxPoint;

        internal IEnumerable<DBObject> Objects => objects.Values;

        internal ObjectId Add(DBObject o)
        {
            o.ObjectId = new ObjectId(this, ++nextHandle);
            objects[o.ObjectId] = o;
            foreach (var sub in o.SubObjects) Add(sub);
            return o.ObjectId;
        }

        internal DBObject Get(ObjectId id) => objects[id];

        // Binding makes the xrefs ordinary blocks of this drawing.
        public void BindXrefs(ObjectIdCollection xrefIds, bool insertBind)
        {
            // insertBind is ignored and only the flag changes. AutoCAD copies the xref's content
            // in and names its symbols in insert or bind style.
            foreach (ObjectId id in xrefIds) ((BlockTableRecord)Get(id)).IsFromExternalReference = false;
        }

        internal void Set(ObjectId id, DBObject o) => objects[id] = o;
    }

    public class BlockTable : DBObject, IEnumerable<ObjectId>
    {
        internal Dictionary<string, ObjectId> Records { get; } = new(StringComparer.OrdinalIgnoreCase);
        public ObjectId this[string name] => Records[name];

        public ObjectId Add(BlockTableRecord record) => Records[record.Name] = Database.Add(record);

        public IEnumerator<ObjectId> GetEnumerator() => Records.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly List<ObjectId> entities = [];

        public string Name { get; set; }
        public bool IsFromExternalReference { get; set; }

        /// <summary>
        /// Both flags are ignored and only direct references are found. AutoCAD also returns nested
        /// references when directOnly is false.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            var ids = new ObjectIdCollection();
            foreach (var reference in Database.Objects.OfType<BlockReference>().Where(r => !r.IsErased && r.BlockTableRecord == ObjectId)) ids.Add(reference.ObjectId);
            return ids;
        }

        public ObjectId AppendEntity(Entity entity)
        {
            entities.Add(Database.Add(entity));
            return entity.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() =>
            entities.Where(id => !Database.Get(id).IsErased).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> layers = [];

        public bool Has(string name) => this[name] != ObjectId.Null;

        /// <summary>
        /// An unknown name gives ObjectId.Null in this stub, unlike AutoCAD, whose symbol table
        /// indexer throws.
        /// </summary>
        public ObjectId this[string name] => layers.FirstOrDefault(id =>
            string.Equals(((LayerTableRecord)Database.Get(id)).Name, name, StringComparison.OrdinalIgnoreCase));

        public ObjectId Add(LayerTableRecord record)
        {
            layers.Add(Database.Add(record));
            return record.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => layers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTableRecord : DBObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Color Color { get; set; }
        public Transparency Transparency { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
        public bool IsOff { get; set; }
        public bool IsPlottable { get; set; }
        public bool ViewportVisibilityDefault { get; set; }
        public ObjectId LinetypeObjectId { get; set; }
        public LineWeight LineWeight { get; set; }
    }

    public class RegAppTable : DBObject
    {
        private readonly List<RegAppTableRecord> records = [];

        public bool Has(string name) => records.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Add(RegAppTableRecord record)
        {
            Database.Add(record);
            records.Add(record);
        }
    }

    public class RegAppTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class GeoLocationData : DBObject
    {
        public string CoordinateSystem { get; set; } = "";
    }

    public class Layout : DBObject { }

    public class ResultBuffer : IDisposable
    {
        private readonly TypedValue[] values;
        public ResultBuffer(params TypedValue[] values) { this.values = values; }
        public TypedValue[] AsArray() => values;
        public void Dispose() { }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = typeCode; Value = value; }
        public int TypeCode { get; }
        public object Value { get; }
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> ids = [];
        public int Count => ids.Count;
        public void Add(ObjectId id) => ids.Add(id);
        public bool Contains(ObjectId id) => ids.Contains(id);
        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Transaction : IDisposable
    {
        private readonly Database database;

        internal Transaction(Database database) { this.database = database; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) =>
            id.GetObject(mode, openErased);

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.ObjectId == ObjectId.Null) database.Add(obj);
        }

        /// <summary>
        /// Commit and Dispose change nothing here, so changes stay after a Dispose without Commit,
        /// unlike AutoCAD, which aborts an uncommitted transaction.
        /// </summary>
        public void Commit() { }

        public void Dispose() => database.TransactionManager.Open.Remove(this);
    }

    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(Database database) : base(database) { }
    }

    public class TransactionManager
    {
        private readonly Database database;

        internal TransactionManager(Database database) { this.database = database; }

        internal List<Transaction> Open { get; } = [];

        public Transaction TopTransaction => Open.LastOrDefault();

        public Transaction StartTransaction()
        {
            var tr = new Transaction(database);
            Open.Add(tr);
            return tr;
        }

        public OpenCloseTransaction StartOpenCloseTransaction() => new(database);
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; internal set; }
    }
}
