/*
 * Converts an AutoCAD Point3d to and from a JSON object with numeric X, Y and Z properties, as
 * used for EventPoint's Location. Write rounds each coordinate to ExtenstionClass.DOUBLE_ROUND
 * decimal places, while Read takes the properties in any order.
 */
using System;
using Autodesk.AutoCAD.Geometry;
using System.Text.Json;
using System.Text.Json.Serialization;
using IxteNor;

namespace BelretecCoordinateTransformation.Civil
{
    public class Point3dConverter : JsonConverter<Point3d>
    {
        public override Point3d Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Any other starting token, such as null or an array, is rejected.
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException();

            // A coordinate missing from the JSON stays 0, so {"X":1} reads as (1,0,0).
            double x = 0;
            double y = 0;
            double z = 0;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return new Point3d(x, y, z);
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    string propertyName = reader.GetString();
                    // Moves onto the property's value; a non-numeric X, Y or Z value makes
                    // GetDouble throw.
                    reader.Read();
                    switch (propertyName)
                    {
                        case "X": x = reader.GetDouble(); break;
                        case "Y": y = reader.GetDouble(); break;
                        case "Z": z = reader.GetDouble(); break;
                    }
                }
            }

            // Reached only when the input ends before the closing brace.
            throw new JsonException();
        }

        public override void Write(Utf8JsonWriter writer, Point3d value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Rounding happens only here, so writing and reading back keeps no digits beyond
            // DOUBLE_ROUND.
            writer.WriteNumber("X", Math.Round(value.X, IxteNor.ExtenstionClass.DOUBLE_ROUND));
            writer.WriteNumber("Y", Math.Round(value.Y, IxteNor.ExtenstionClass.DOUBLE_ROUND));
            writer.WriteNumber("Z", Math.Round(value.Z, IxteNor.ExtenstionClass.DOUBLE_ROUND));
            writer.WriteEndObject();
        }
    }
}
