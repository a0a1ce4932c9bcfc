/*
 * Sends Data to URL as a PUT through the backend handler and finishes asynchronously in the
 * callback.
 */
using UnityEngine;

namespace NorneRel.Data
{
	public class SyncToServerRequest : SyncRequest<SyncToServerRequest>
	{
		public SyncToServerRequest()
		{
		}
		
		public override void Sync(){
			this.BackendHandlerRef.MakeBackendRequest (this.URL, this.HandleOnBackendRequestCompleted, this.Data, IWWW2_HttpMethod.PUT);
		}
		
		/// <summary>
		/// Both outcomes set Successful and Result from the response and reach OnComplete; failures
		/// also log the status code.
		/// </summary>
		void HandleOnBackendRequestCompleted (BackendResult result)
		{
			this.Successful = result.Success;
			this.Result = result.Body;
			
			if(!this.Successful){
				UnityEngine.Debug.LogWarning("[DataCubesSync]Sync To Server Failed. Status Code: " + result.StatusCode);
			}
			
			if(this.OnComplete != null){
				this.OnComplete(this); 
			}
		}
	}
}
