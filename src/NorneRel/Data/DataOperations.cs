/*
 * Turns a data object into the list of set and unset requests needed to bring the data center in
 * line with it, flattening the object with ConvertToKV under the given root name.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace NorneRel.Data
{
	public class DataOperations<T>
		where T : new()
	{
		private IDataCenter dataCenter;
		private ConvertToKV<T> dataFlatten;
		
		public DataOperations (IDataCenter dataCenter, string rootName)
		{
			this.dataCenter = dataCenter;
			dataFlatten = new ConvertToKV<T>(rootName);
		}

		public IOperationRequest[]  GenerateOperations (T data) {
			List<IOperationRequest> operations = new List<IOperationRequest> ();

			// Null data yields an empty array. A value whose ToString text or scope differs from
			// the center's, such as 10 against a stored 9, becomes a Set. A null value becomes an
			// Unset only while the center still holds one.
			if (data != null) {
				dataFlatten.Convert (data, (key, value, scope) => {
					IOperationRequest operation = null;
					if (value != null) {
						if (dataCenter.GetValue (key) != value.ToString () || dataCenter.GetKeyScope (key) != scope) {
							operation = new SetOperationRequest (key, value, scope);
						}
					} else if (dataCenter.GetValue (key) != null) {
						operation = new UnsetOperationRequest (key);
					}
					if (operation != null) {
						operations.Add (operation);
					}
				});
			}

			return operations.ToArray ();
		}
	}
}
