/*
 * Delegate that writes the given object out through the supplied JsonWriter.
 */
using BackEnd.GalvovelLitJson;

namespace JsonWriting
{
    internal delegate void JsonWriteHandler(object obj, JsonWriter writer);
}
