/*
 * Builds a request that removes one key by sending it with a JSON null value. Unlike a set request
 * it carries no scope field, and GetValue reports the literal text "null".
 */
using System;

namespace NorneRel.Data
{
	/// <summary>
	/// An operation request for unsetting a value in the datacubes
	/// </summary>
	public class UnsetOperationRequest : IOperationRequest
	{
		private JSONObject jsonObj;
		private string key;

		public UnsetOperationRequest(string key)
		{
			jsonObj = JSONObject.Create();
			jsonObj.AddField("key", key);
			// The JSON holds a real null, while GetValue returns the four-character string.
			jsonObj.AddField("value", JSONObject.nullJO);
			this.key = key;
		}

		public string GetKey()
		{
			return key;
		}

		public string GetValue()
		{
			return "null";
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
			UnsetOperationRequest request = obj as UnsetOperationRequest;
			// Equality compares the built JSON objects, so two unsets of the same key are equal.
			return request != null && jsonObj.Equals(request.jsonObj);
		}
	}
}
