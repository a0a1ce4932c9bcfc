/*
 * Writes Data to local storage under URL, records "success" or "fail" from the storage result, and
 * invokes OnComplete before Sync returns.
 */
using UnityEngine;

namespace NorneRel.Data
{
	public class SyncToFileRequest : SyncRequest<SyncToFileRequest>
	{
		public SyncToFileRequest()
		{
		}

		public override void Sync(){
			
			this.Successful = this.LocalStorageRef.SaveUserData(this.Data,this.URL);
			
			if(this.Successful){
				this.Result = "success";
			}else{
				this.Result = "fail";
			}
			
			if(this.OnComplete != null){
				this.OnComplete(this);
			}
		}
	}
}
