/*
 * Shared Json.NET settings that write no type names, skip nulls and default values, and route
 * bool, float and int through custom converters. Booleans are written as 1 or 0, and all three
 * types are read back from the token's text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class GlobalSettings
{
	public static JsonSerializerSettings SerializerSettings
	{
		get { return _serializerSettings; }
	}

	private static JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
							{
								TypeNameHandling = TypeNameHandling.None,
								NullValueHandling = NullValueHandling.Ignore,
								DefaultValueHandling = DefaultValueHandling.Ignore,
								Converters = new List<JsonConverter>()
								{
								new BoolConverter(),
								new FloatConverter(),
								new IntConverter()	
								}
							};

	/// <summary>
	/// конфиг
	/// </summary>
	public const string CONFIG_FILE = "configs/config.json";

	public class BoolConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value,
								JsonSerializer serializer)
		{
			writer.WriteValue(((bool)value)?1:0);
		}

		public override object ReadJson(JsonReader reader, Type objectType,
								object existingValue, JsonSerializer serializer)
		{
			// Only token text that is exactly "1" reads as true. "0", a JSON true literal (whose
			// text is "True") and anything else read as false.
			return reader.Value.ToString() == "1";
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(bool);
		}
	}

	public class FloatConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value,
								JsonSerializer serializer)
		{
			writer.WriteValue((float)value);
		}

		public override object ReadJson(JsonReader reader, Type objectType,
								object existingValue, JsonSerializer serializer)
		{
			float f = 0;
			// A failed parse leaves f at 0, so unparseable text reads as 0 instead of throwing.
			float.TryParse(reader.Value.ToString(), out f);
			return f;
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(float);
		}
	}

	public class IntConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value,
								JsonSerializer serializer)
		{
			writer.WriteValue((int)value);
		}

		public override object ReadJson(JsonReader reader, Type objectType,
								object existingValue, JsonSerializer serializer)
		{
			int i = 0;
			// A failed parse yields 0: "7" reads as 7, while "7.5" fails integer parsing and reads
			// as 0.
			int.TryParse(reader.Value.ToString(), out i);
			return i;
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(int);
		}
	}
}
