/*
 * Declares delegates taking an object and JsonWriter, or converting one input value, plus a
 * five-member Condition enum.
 */
namespace LitJson
{
	internal delegate void ExporterFunc (object obj, JsonWriter writer);

	internal delegate object ImporterFunc (object input);

    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}
