/*
 * Turns JSON text into a tree of JSONNode values and back, using System.Text.Json. Parse reads a
 * JsonDocument, and From walks it recursively. Objects become JSONClass, arrays become JSONArray,
 * and strings become JSONData marked as strings. Numbers, true, false and null become JSONData
 * holding their raw text. Writing goes the other way: Write on each node feeds one Utf8JsonWriter,
 * which ToJson and SaveToFile use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
	/// <summary>
	/// A JSON value. A plain JSONNode stands for a missing key or index: its text is empty, and
	/// indexing it again gives another missing node, so lookups can be chained without checks.
	/// </summary>
	public class JSONNode
	{
		public virtual JSONNode this[string key]
		{
			get { return new JSONNode(); }
		}

		public virtual JSONNode this[int index]
		{
			get { return new JSONNode(); }
		}

		public virtual int Count
		{
			get { return 0; }
		}

		public JSONArray AsArray
		{
			// A non-array gives a fresh empty array, so looping over a missing key runs zero
			// times; that array is not attached to anything.
			get { return this as JSONArray ?? new JSONArray(); }
		}

		public bool AsBool
		{
			get
			{
				bool value;
				// Only text that bool.TryParse reads as true gives true, such as the literal true
				// or a string "True"; a missing node, "yes" or 1 give false.
				return bool.TryParse(ToString(), out value) && value;
			}
		}

		public override string ToString()
		{
			return "";
		}

		internal virtual void Write(Utf8JsonWriter writer)
		{
			writer.WriteNullValue();
		}

		protected string ToJson()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(writer);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static implicit operator string(JSONNode node)
		{
			// A null node gives null and a missing node gives the empty string; a JSON null
			// literal gives the text "null".
			return node == null ? null : node.ToString();
		}

		public static JSONNode Parse(string text)
		{
			// From copies every value out as a string before the document is disposed, so the tree
			// keeps nothing from it.
			using (JsonDocument document = JsonDocument.Parse(text))
			{
				return From(document.RootElement);
			}
		}

		private static JSONNode From(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					JSONClass obj = new JSONClass();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						// A repeated key keeps the later value.
						obj.Set(property.Name, From(property.Value));
					}
					return obj;
				case JsonValueKind.Array:
					JSONArray array = new JSONArray();
					foreach (JsonElement item in element.EnumerateArray())
					{
						array.Add(From(item));
					}
					return array;
				case JsonValueKind.String:
					return new JSONData(element.GetString(), true);
				default:
					// The raw text is kept exactly, so 1.50 stays "1.50" and is written back
					// unchanged.
					return new JSONData(element.GetRawText(), false);
			}
		}

		public static JSONNode LoadFromFile(string path)
		{
			return Parse(File.ReadAllText(path, Encoding.UTF8));
		}

		public void SaveToFile(string path)
		{
			string directory = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(directory);
			// The full path gives a bare file name a folder to create. The file is written as
			// UTF-8 without a byte order mark.
			File.WriteAllText(path, ToJson(), new UTF8Encoding(false));
		}
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		private readonly List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			// An index outside 0..Count-1 gives a missing node instead of throwing.
			get { return index >= 0 && index < items.Count ? items[index] : new JSONNode(); }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public void Add(JSONNode item)
		{
			items.Add(item);
		}

		public void Remove(JSONNode item)
		{
			// Removes only the first entry that is this same instance; a different node with equal
			// content stays.
			int index = items.FindIndex(x => ReferenceEquals(x, item));
			if (index >= 0)
			{
				items.RemoveAt(index);
			}
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			return ToJson();
		}

		internal override void Write(Utf8JsonWriter writer)
		{
			writer.WriteStartArray();
			foreach (JSONNode item in items)
			{
				item.Write(writer);
			}
			writer.WriteEndArray();
		}
	}

	/// <summary>
	/// A JSON object; its keys keep the order they were read or set in.
	/// </summary>
	public class JSONClass : JSONNode
	{
		private readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get
			{
				JSONNode value;
				// A null or absent key gives a missing node.
				return key != null && items.TryGetValue(key, out value) ? value : new JSONNode();
			}
		}

		public override int Count
		{
			get { return items.Count; }
		}

		internal void Set(string key, JSONNode value)
		{
			items[key] = value;
		}

		public override string ToString()
		{
			return ToJson();
		}

		internal override void Write(Utf8JsonWriter writer)
		{
			writer.WriteStartObject();
			foreach (KeyValuePair<string, JSONNode> item in items)
			{
				writer.WritePropertyName(item.Key);
				item.Value.Write(writer);
			}
			writer.WriteEndObject();
		}
	}

	/// <summary>
	/// A string, number, bool or null. Its text is the string's value, or the literal as written.
	/// </summary>
	public class JSONData : JSONNode
	{
		private readonly string value;
		private readonly bool isString;

		internal JSONData(string value, bool isString)
		{
			this.value = value;
			this.isString = isString;
		}

		public override string ToString()
		{
			return value;
		}

		internal override void Write(Utf8JsonWriter writer)
		{
			if (isString)
			{
				writer.WriteStringValue(value);
			}
			else
			{
				// Non-strings go out as the literal text they were read with.
				writer.WriteRawValue(value);
			}
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			return JSONNode.Parse(text);
		}
	}
}
