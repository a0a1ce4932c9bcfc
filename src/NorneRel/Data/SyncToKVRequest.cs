/*
 * Queues a data module's generated operations for batch posting and applies them to the key-value
 * store, then reports success.
 */
using UnityEngine;

namespace NorneRel.Data
{
	public class SyncToKVRequest : SyncRequest<SyncToKVRequest>
	{
		public SyncToKVRequest()
		{
		}
		
		public override void Sync(){

			IDataModule module = this.DataCenterRef.GetDataModule(ModuleID);

			// On a revision of -1 nothing is queued or applied, but success is still reported.
			if(this.DataCenterRef.GetRevision() != -1)
			{
				IOperationRequest[] operations = module.GenerateOperations();
				this.DataCenterRef.QueueForBatchPost(operations);
				this.DataCenterRef.UpdateKV(operations);
			}

			this.Successful = true;

			this.Result = "success";
			
			if(this.OnComplete != null){
				this.OnComplete(this);
			}
		}
	}
}
