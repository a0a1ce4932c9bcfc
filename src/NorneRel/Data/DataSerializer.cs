using JsonFx.Json;
using System.Xml.Serialization;


namespace NorneRel.Data
{
	/// <summary>
	/// A data serializer. When asked for the Serializer, it will first check to see if there is a specific
	/// serializer implementation set. If not (which will likely be the case for most implementations) it will use
	/// the configured JsonFXSerializer instead.
	/// </summary>
	public class DataSerializer
	{
		/// <summary>
		/// Shared by every caller; replacing it through SetSerializer affects all later
		/// GetSerializer calls, including ones made by SyncController.SyncFromFile.
		/// </summary>
		private static IDataSerializer impl;

		private DataSerializer() {}

		public static IDataSerializer GetSerializer()
		{
			// Created lazily, so a custom serializer set before the first call means the default
			// is never built; setting null brings the default back on the next call.
			if (impl == null)
			{
				impl = new JsonFXSerializer();
			}

			return impl;
		}

		/// <summary>
		/// Sets a specific serializer implementation to use instead of the default one.
		/// </summary>
		/// <param name="customImpl">Serializer to use</param>
		public static void SetSerializer(IDataSerializer customImpl)
		{
			impl = customImpl;
		}
	}
}
