using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using IxteNor;
using System.Text.Json.Serialization;

namespace BelretecCoordinateTransformation.Civil
{
    /// <summary>
    /// JSON working class
    /// </summary>
    public class EventPoint : IEquatable<EventPoint>
    {
        /// <summary>
        /// The parent id. exclude when exporting json
        /// </summary>
        [JsonIgnore]
        private ObjectId _parentId;

        /// <summary>
        /// Gets or sets the parent id.
        /// </summary>
        /// <value>
        /// The parent id.
        /// </value>
        [JsonIgnore]
        public ObjectId ParentId
        {
            get { return _parentId; }
            set
            {
                _parentId = value;
                // Setting the id also refreshes ParentName. That opens the parent, so a top
                // transaction must already be open on its database.
                GetNameFromParent(_parentId);
            }
        }

        /// <summary>
        /// The parent name
        /// </summary>
        [JsonPropertyName("ParentName")]
        public string ParentName { get; set; }

        /// <summary>
        /// The station values
        /// </summary>
        [JsonConverter(typeof(DoubleConverter))]
        [JsonPropertyName("Station")]
        public double Station { get; set; }

        /// <summary>
        /// The location point3d
        /// </summary>
        [JsonConverter(typeof(Point3dConverter))]
        [JsonPropertyName("Location")]
        public Point3d Location { get; set; }


        /// <summary>
        /// Gets the name from parent.
        /// </summary>
        /// <param name="parentId">The parent id.</param>
        public void GetNameFromParent(ObjectId parentId)
        {
            if (parentId == ObjectId.Null)
                return;
            //the caller's transaction, which stays open
            var tr = parentId.Database.TransactionManager.TopTransaction;
            {
                DBObject acDBObj = parentId.GetObject(OpenMode.ForRead);
                if (acDBObj == null)
                    return;
                // Civil entities get "TypeName Name". Any other object gets an empty name.
                if (acDBObj is Autodesk.Civil.DatabaseServices.Entity civilObject)
                    ParentName = $"{civilObject.GetType().Name} {civilObject.Name}";
                else
                    ParentName = string.Empty;
            }
        }


        /// <summary>
        /// A null id on either side counts as a match. Points read from JSON have no id, because it
        /// is ignored there, so they still compare by name, station and location.
        /// </summary>
        private bool ParentIdEqual(EventPoint other)
        {
            if (ParentId == ObjectId.Null || other.ParentId == ObjectId.Null)
                return true;
            return ParentId == other.ParentId;
        }


        /// <summary>
        /// Because of the null-id wildcard and the tolerant comparisons, this equality is not
        /// transitive.
        /// </summary>
        public bool Equals(EventPoint other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return ParentIdEqual(other)
                && ParentName == other.ParentName
                && ExtenstionClass.EqualsEx(Station, other.Station)
                && ExtenstionClass.EqualsEx(Location, other.Location);
        }

        public override bool Equals(object obj)
        {
            return obj is EventPoint other && Equals(other);
        }
        public override int GetHashCode()
        {
            //Equals lets a null parent id match any and compares Station and Location within a tolerance
            return HashCode.Combine(ParentName);
        }


        public static bool operator ==(EventPoint left, EventPoint right)
        {
            // Both null compare equal. A null right side is handled by Equals.
            if (left is null)
                return right is null;
            return left.Equals(right);
        }

        public static bool operator !=(EventPoint left, EventPoint right)
        {
            return !(left == right);
        }
    }
}
