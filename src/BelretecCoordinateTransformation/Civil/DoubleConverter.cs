/*
 * JSON converter for double that reads numbers unchanged but writes them rounded to
 * IxteNor.ExtenstionClass.DOUBLE_ROUND decimal places, so serialized output holds fewer digits
 * than the values in memory.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelretecCoordinateTransformation.Civil
{
    public class DoubleConverter : JsonConverter<double>
    {
        public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.GetDouble();
        }

        public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
        {
            writer.WriteNumberValue(Math.Round(value, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        }
    }
}
