/*
 * Models a data service reply read from JSON: public and private data maps, revision, operation
 * details and any error.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace NorneRel.Data
{
	public class DataResponse
	{
		public ResponseError error { get; set; }
		public string errorBody { get; set; }

		public string id { get; set; }
		public string game { get; set; }
		public DataGroup data { get; set; }
		public int revision { get; set; }
		public Dictionary<string, string> operation { get; set; }

		public class DataGroup
		{
			public Dictionary<string, object> public_data { get; set; }
			public Dictionary<string, object> private_data { get; set; }
		}

		/// <summary>
		/// No parse exception escapes. On any failure the result is a response marked UnknownError,
		/// with the raw text kept in errorBody.
		/// </summary>
		public static DataResponse Create(string rawString) {
			try
			{
				return JsonReader.Deserialize<DataResponse>(rawString);
			}
			catch(System.Exception)
			{
				DataResponse response = new DataResponse();
				response.error = ResponseError.UnknownError;
				response.errorBody = rawString;
				return response;
			}
		}
	}
}
