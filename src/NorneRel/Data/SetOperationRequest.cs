/*
 * Builds a set operation for one key as a JSON object with key and value fields, plus a scope
 * field for private or public scope. The constructor picks a typed Set overload from the value's
 * runtime type, then adds the scope field after key and value.
 */
using System;

namespace NorneRel.Data
{
	/// <summary>
	/// An operation request for a setter in the DataCubes
	/// </summary>
	public class SetOperationRequest : IOperationRequest
	{
		private JSONObject jsonObj;
		private string key;
		private object value;

		public SetOperationRequest(string key, object value, Scope scope = Scope.PRIVATE)
		{
			// Only string, int, bool and float keep their type in the JSON. Any other value, such
			// as a double 2.5, is stored as its ToString text "2.5".
			if (value is string)
			{
				Set(key, 	(string) value);
			}
			else if (value is int)
			{
				Set(key, 	(int) value);
			}
			else if (value is bool)
			{
				Set(key, 	(bool) value);
			}
			else if (value is float)
			{
				Set(key, 	(float) value);
			}
			else
			{
				Set(key, 	value.ToString());
			}

			// A Scope other than PRIVATE or PUBLIC adds no scope field.
			switch (scope)
			{
				case Scope.PRIVATE:
					jsonObj.AddField("scope", "private");
					break;
				case Scope.PUBLIC:
					jsonObj.AddField("scope", "public");
					break;
			}
		}

		private void Set(string key, string 	value)
		{
			// Each overload starts a fresh JSONObject and overwrites key and value, so the
			// constructor's single Set call defines the whole request.
			jsonObj = JSONObject.Create();
			this.key 	= key;
			this.value 	= value;
			jsonObj.AddField("key", 	key);
			jsonObj.AddField("value", 	value);
		}

		private void Set(string key, int 	value)
		{
			jsonObj = JSONObject.Create();
			this.key 	= key;
			this.value 	= value;
			jsonObj.AddField("key", 	key);
			jsonObj.AddField("value", 	value);
		}

		private void Set(string key, bool 	value)
		{
			jsonObj = JSONObject.Create();
			this.key 	= key;
			this.value 	= value;
			jsonObj.AddField("key", 	key);
			jsonObj.AddField("value", 	value);
		}

		private void Set(string key, float 	value)
		{
			jsonObj = JSONObject.Create();
			this.key 	= key;
			this.value 	= value;
			jsonObj.AddField("key", 	key);
			jsonObj.AddField("value", 	value);
		}

		public string GetKey()
		{
			return key;
		}

		public string GetValue()
		{
			// Returns the stored value's text, so an int 5 gives "5" and a bool true gives "True".
			return value == null ? null : value.ToString();
		}

		public JSONObject ToJSONObject()
		{
			return jsonObj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(System.Object obj)
		{
			SetOperationRequest request = obj as SetOperationRequest;
			// Equality is decided by the built JSON objects, so the scope field counts along with
			// key and value.
			return request != null && jsonObj.Equals(request.jsonObj);
		}
	}
}
