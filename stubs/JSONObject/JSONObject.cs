// Stand-in for the JSONObject Unity asset, handing on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using NJ = Newtonsoft.Json;

/// <summary>
/// A mutable JSON node, as in the JSONObject asset: null, string, number, bool, object or array.
/// Children are held by reference, so a node added to a parent and filled in later shows its
/// later content when the parent is printed. Parsing and printing go through Newtonsoft.
/// </summary>
public class JSONObject
{
	private enum Kind
	{
		Null,
		String,
		Number,
		Bool,
		Object,
		Array,
	}

	private Kind kind = Kind.Null;
	private List<string> keys;
	private List<JSONObject> list;
	private double n;
	private long i;
	private bool useInt;
	private bool useFloat;
	private bool b;

	/// <summary>The text of a string node (unescaped); null for other kinds.</summary>
	public string str;

	/// <summary>A null node; it turns into an object on the first AddField/SetField.</summary>
	public JSONObject()
	{
	}

	/// <summary>
	/// Parses JSON text. Empty or invalid text gives a null node (the asset logged a warning and did
	/// the same).
	/// </summary>
	public JSONObject(string json)
	{
		if (string.IsNullOrWhiteSpace(json))
		{
			return;
		}
		JToken token;
		try
		{
			using (var text = new StringReader(json))
			using (var reader = new NJ.JsonTextReader(text))
			{
				reader.DateParseHandling = NJ.DateParseHandling.None;
				reader.FloatParseHandling = NJ.FloatParseHandling.Double;
				token = JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
			}
		}
		catch (NJ.JsonReaderException)
		{
			return;
		}
		this.Load(token);
	}

	/// <summary>A new null node.</summary>
	public static JSONObject Create()
	{
		return new JSONObject();
	}

	/// <summary>A new node that prints as JSON null.</summary>
	public static JSONObject nullJO
	{
		get { return new JSONObject(); }
	}

	// ---------------------------------------------------------------- building

	public void AddField(string name, string val)
	{
		this.AddField(name, StringNode(val));
	}

	public void AddField(string name, int val)
	{
		this.AddField(name, IntNode(val));
	}

	public void AddField(string name, bool val)
	{
		this.AddField(name, BoolNode(val));
	}

	public void AddField(string name, float val)
	{
		this.AddField(name, FloatNode(val));
	}

	/// <summary>
	/// Adds a member (a null node becomes an object first). A name that is already there has its
	/// value replaced, since JSON output cannot hold the same key twice.
	/// </summary>
	public void AddField(string name, JSONObject obj)
	{
		if (obj == null)
		{
			obj = new JSONObject();
		}
		if (this.kind != Kind.Object)
		{
			if (this.kind == Kind.Array)
			{
				// The asset turned an array into an object, making up keys for the items.
				this.keys = new List<string>();
				for (int index = 0; index < this.list.Count; index++)
				{
					this.keys.Add(index.ToString(CultureInfo.InvariantCulture));
				}
			}
			else
			{
				this.keys = new List<string>();
				this.list = new List<JSONObject>();
			}
			this.kind = Kind.Object;
			this.str = null;
		}
		int at = this.keys.IndexOf(name);
		if (at >= 0)
		{
			this.list[at] = obj;
		}
		else
		{
			this.keys.Add(name);
			this.list.Add(obj);
		}
	}

	public void SetField(string name, string val)
	{
		this.SetField(name, StringNode(val));
	}

	public void SetField(string name, int val)
	{
		this.SetField(name, IntNode(val));
	}

	public void SetField(string name, bool val)
	{
		this.SetField(name, BoolNode(val));
	}

	public void SetField(string name, float val)
	{
		this.SetField(name, FloatNode(val));
	}

	/// <summary>Replaces the member's value, or adds the member.</summary>
	public void SetField(string name, JSONObject obj)
	{
		this.AddField(name, obj);
	}

	/// <summary>The member's node, or null when this is not an object or has no such member.</summary>
	public JSONObject GetField(string name)
	{
		if (this.kind != Kind.Object)
		{
			return null;
		}
		int at = this.keys.IndexOf(name);
		return at >= 0 ? this.list[at] : null;
	}

	// ---------------------------------------------------------------- printing

	/// <summary>JSON text; pretty puts one member per line with tab indents.</summary>
	public string print(bool pretty = false)
	{
		using (var text = new StringWriter(CultureInfo.InvariantCulture))
		{
			using (var writer = new NJ.JsonTextWriter(text))
			{
				writer.CloseOutput = false;
				if (pretty)
				{
					writer.Formatting = NJ.Formatting.Indented;
					writer.Indentation = 1;
					writer.IndentChar = '\t';
				}
				else
				{
					writer.Formatting = NJ.Formatting.None;
				}
				this.ToToken(0).WriteTo(writer);
				writer.Flush();
			}
			return text.ToString();
		}
	}

	/// <summary>Compact JSON text (a string node includes its quotes).</summary>
	public override string ToString()
	{
		return this.print(false);
	}

	/// <summary>Same JSON content (member order does not matter).</summary>
	public override bool Equals(object obj)
	{
		var other = obj as JSONObject;
		if (other == null)
		{
			return false;
		}
		if (ReferenceEquals(this, other))
		{
			return true;
		}
		return JToken.DeepEquals(this.ToToken(0), other.ToToken(0));
	}

	public override int GetHashCode()
	{
		return JToken.EqualityComparer.GetHashCode(this.ToToken(0));
	}

	// ---------------------------------------------------------------- internals

	private static JSONObject StringNode(string val)
	{
		var node = new JSONObject();
		if (val != null)
		{
			node.kind = Kind.String;
			node.str = val;
		}
		return node;
	}

	private static JSONObject IntNode(long val)
	{
		return new JSONObject { kind = Kind.Number, i = val, n = val, useInt = true };
	}

	private static JSONObject FloatNode(float val)
	{
		return new JSONObject { kind = Kind.Number, n = val, i = (long)val, useFloat = true };
	}

	private static JSONObject BoolNode(bool val)
	{
		return new JSONObject { kind = Kind.Bool, b = val };
	}

	private void Load(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				this.kind = Kind.Object;
				this.keys = new List<string>();
				this.list = new List<JSONObject>();
				foreach (JProperty property in ((JObject)token).Properties())
				{
					var child = new JSONObject();
					child.Load(property.Value);
					int at = this.keys.IndexOf(property.Name);
					if (at >= 0)
					{
						this.list[at] = child;
					}
					else
					{
						this.keys.Add(property.Name);
						this.list.Add(child);
					}
				}
				break;
			case JTokenType.Array:
				this.kind = Kind.Array;
				this.list = new List<JSONObject>();
				foreach (JToken item in (JArray)token)
				{
					var child = new JSONObject();
					child.Load(item);
					this.list.Add(child);
				}
				break;
			case JTokenType.Integer:
			{
				object raw = ((JValue)token).Value;
				double asDouble = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
				if (asDouble >= long.MinValue && asDouble <= long.MaxValue && !(raw is System.Numerics.BigInteger))
				{
					this.i = Convert.ToInt64(raw, CultureInfo.InvariantCulture);
					this.useInt = true;
				}
				this.kind = Kind.Number;
				this.n = asDouble;
				break;
			}
			case JTokenType.Float:
				this.kind = Kind.Number;
				this.n = Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
				this.i = (long)this.n;
				break;
			case JTokenType.Boolean:
				this.kind = Kind.Bool;
				this.b = (bool)((JValue)token).Value;
				break;
			case JTokenType.String:
				this.kind = Kind.String;
				this.str = (string)((JValue)token).Value;
				break;
			case JTokenType.Null:
			case JTokenType.Undefined:
				this.kind = Kind.Null;
				break;
			default:
				this.kind = Kind.String;
				this.str = Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
				break;
		}
	}

	private JToken ToToken(int depth)
	{
		// Guards against a node that (directly or not) contains itself.
		if (depth > 512)
		{
			throw new InvalidOperationException("JSONObject nesting is too deep (does a node contain itself?).");
		}
		switch (this.kind)
		{
			case Kind.String:
				return new JValue(this.str);
			case Kind.Bool:
				return new JValue(this.b);
			case Kind.Number:
				if (this.useInt)
				{
					return new JValue(this.i);
				}
				if (double.IsNaN(this.n) || double.IsInfinity(this.n))
				{
					return JValue.CreateNull();
				}
				return new JRaw(this.useFloat
					? ((float)this.n).ToString("R", CultureInfo.InvariantCulture)
					: this.n.ToString("R", CultureInfo.InvariantCulture));
			case Kind.Object:
			{
				var obj = new JObject();
				for (int index = 0; index < this.keys.Count; index++)
				{
					obj[this.keys[index]] = this.list[index].ToToken(depth + 1);
				}
				return obj;
			}
			case Kind.Array:
			{
				var array = new JArray();
				foreach (JSONObject item in this.list)
				{
					array.Add(item.ToToken(depth + 1));
				}
				return array;
			}
			default:
				return JValue.CreateNull();
		}
	}
}
