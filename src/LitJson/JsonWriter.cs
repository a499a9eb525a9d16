/*
 * Declares a generic void delegate receiving a typed value and a JsonWriter.
 */
namespace LitJson
{
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
}
