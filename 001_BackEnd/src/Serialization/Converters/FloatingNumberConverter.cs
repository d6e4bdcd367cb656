using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Serialization.Converters
{
    //
    // 요약:
    //     Writes implict types for integers and floating-point numbers.
    internal class FloatingNumberConverter : JsonConverter
    {
        /// <summary>
        /// Write-only: Json.NET does not use this converter for reading, so ReadJson is not
        /// reached.
        /// </summary>
        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }

        //
        // 요약:
        //     Returns whether or not we need the converter for a particular object type. This
        //     is limited to floating-point types.
        //
        // 매개 변수:
        //   objectType:
        //     The type to check if it's a number.
        //
        // 반환 값:
        //     Whether or not the type being checked is a number.
        public override bool CanConvert(System.Type objectType)
        {
            return (objectType == typeof(decimal)) || (objectType == typeof(float)) || (objectType == typeof(double));
        }

        //
        // 요약:
        //     Writes the type based on whether it's an integral type or not. This is useful
        //     for roundtripping when a float can look like an integer.
        //
        // 매개 변수:
        //   writer:
        //     The writer to write the given object to.
        //
        //   value:
        //     The object to write to the writer.
        //
        //   serializer:
        //     The serializer on calling this method.
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (DoesDoubleLookLikeInteger(value))
            {
                // CultureInfo is dependent on the thread's current culture, therefore we need
                // CultureInfo.InvariantCulture
                writer.WriteRawValue(NumberFormatting.NumberFormatter.ToInvariantString(System.Convert.ToInt64(value)));
            }
            else
            {
                double doubleValue = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

                writer.WriteRawValue(doubleValue.ToString("R", CultureInfo.InvariantCulture)); // Always writes the shortest string, which works for roundtripping
            }
        }

        //
        // 요약:
        //     Determines whether a number can be represented as an integer.
        //
        // 매개 변수:
        //   value:
        //     An object to check to see if it's a float representation of an integral.
        //
        // 반환 값:
        //     Whether or not the value represents an integral value.
        private static bool DoesDoubleLookLikeInteger(object value)
        {
            if (value is decimal)
            {
                // Element 3 holds the decimal scale in bits 16-23, and scale 0 means no digits
                // after the point. 1.0m has scale 1, so it takes the double path and still prints
                // "1".
                return (decimal.GetBits((decimal)value)[3] >> 16 & 255) == 0
                    && (decimal)value >= long.MinValue && (decimal)value <= long.MaxValue;
            }
            else if ((value is float) || (value is double))
            {
                double doubleValue = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

                // NaN never equals itself, so it goes to the "R" path. Infinities and whole values
                // outside the 64-bit integer range also go to the "R" path.
                return doubleValue == Math.Truncate(doubleValue)
                    && doubleValue >= long.MinValue && doubleValue < long.MaxValue;
            }

            return false;
        }
    }
}
