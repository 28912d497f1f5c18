/*
 * Data holder for one geoid model: its name, display name, type and file path, plus its grid
 * header values such as bounds, spacing, sizes, byte order, datum and no-data marker.
 * GeoidModelLibrary sets the name and path, and the readers fill the rest through ref.
 */
namespace IxteNor
{
    public class GeoidModelFile
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public ModelType GeoidModelType { get; set; }
        public string FileName { get; set; }
        public int ByteCount { get; set; }
        //{lat, lon} in degrees
        public double[] MinPoint { get; set; }
        /// <summary>
        /// Uses the same {lat, lon} layout as MinPoint; the Ellipsoid entry spans [-90, -180] to
        /// [90, 180].
        /// </summary>
        public double[] MaxPoint { get; set; }
        public bool LittleEndian { get; set; }
        public double DeltaLat { get; set; }
        public double DeltaLon { get; set; }
        //arc-seconds
        public int DeltaLatI { get; set; }
        public int DeltaLonI { get; set; }
        public int North { get; set; }
        public int South { get; set; }
        public int East { get; set; }
        public int West { get; set; }
        public int NumberLat { get; set; }
        public int NumberLong { get; set; }
        public string Datum { get; set; }
        public double NoData { get; set; }
    }
}
