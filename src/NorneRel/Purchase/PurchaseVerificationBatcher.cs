/*
 * Queues purchase verification requests, persists the queue in PlayerPrefs per user, and sends
 * them to the backend one at a time. Init loads the saved queue and starts sending;
 * AddPurchaseTransaction appends, saves, and starts sending if no run is active. Each response
 * raises VerificationComplete or VerificationFailed with the product ID, and BatchingComplete
 * fires whenever a run stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneRel.Purchase;
using JsonFx.Json;



namespace NorneRel.Purchase
{
	public class PurchaseVerificationBatcher : IPurchaseVerificationBatcher
	{
		private class BatchData
		{
			public string productId;
			public string url;
			public string verificationBody;
			public string[] args;
			public IWWW2_HttpMethod httpMethod;
		}

		public event Action BatchingComplete;
		public event Action<string> VerificationComplete;
		public event Action<string> VerificationFailed;

		//references
		IBackendHandler backendHandler;

		//state data
		List<BatchData> batchData;
		/// <summary>
		/// Prevents a second send chain while one is in flight; it is cleared only when a run
		/// stops.
		/// </summary>
		bool batchStarted;

		/// <summary>
		/// With args, the URL is a format string: "verify/{0}" with {"abc"} becomes "verify/abc".
		/// </summary>
		private string GenerateURL(string url, string[] args)
		{
			if (args != null)
			{
				return string.Format(url, args);
			}
			return url;
		}

		void BatchSend(){
			if(this.batchData.Count > 0){
				// Each occurrence of the text -1 in the head entry's body is replaced with the
				// user item ID just before it is sent.
				this.batchData [0].verificationBody = this.batchData [0].verificationBody.Replace ("-1", this.backendHandler.GetUserItemID ());
				this.backendHandler.MakeBackendRequest(GenerateURL(this.batchData[0].url, this.batchData[0].args), (BackendResult result) =>
				                                       {
					// The callback reads batchData[0] again, which is still the sent entry because
					// other calls only append to the list.
					if(result.Success){

						//fires before we process the batch
						if(this.VerificationComplete != null){
							this.VerificationComplete(this.batchData[0].productId);
						}

						this.batchData.RemoveAt(0);
						this.BatchSend();

					}else if(result.StatusCode == System.Net.HttpStatusCode.BadRequest){

						//fires before we process the batch
						if(this.VerificationFailed != null){
							this.VerificationFailed(this.batchData[0].productId);
						}

						this.batchData.RemoveAt(0);
						this.BatchSend();

					}else{


						if(this.VerificationFailed != null){
							this.VerificationFailed(this.batchData[0].productId);
						}

						// Any other failure stops the run and leaves the entry at the head, so the
						// next StartBatch sends it again.
						this.batchStarted = false; 
						if(this.BatchingComplete != null)
							this.BatchingComplete(); 
					}
				}, 
				this.batchData[0].verificationBody,
				this.batchData[0].httpMethod);


			}else{
				this.batchStarted = false;
				if(this.BatchingComplete != null)
					this.BatchingComplete();
			}
		}

		void StartBatch(){
			if(!this.batchStarted){
				this.batchStarted = true;
				this.BatchSend();
			}
		}

		void LoadBatchData(){
			// No saved value yields "[]", an empty queue.
			this.batchData = new List<BatchData>(JsonReader.Deserialize<BatchData[]>(PlayerPrefs.GetString(string.Format("{0}_{1}_Purchases", backendHandler.GetUserID(), backendHandler.GetUserItemID()), "[]")));
		}

		public void SaveBatchData(){
			string json = JsonWriter.Serialize (this.batchData.ToArray ());
			PlayerPrefs.SetString(string.Format("{0}_{1}_Purchases", backendHandler.GetUserID(), backendHandler.GetUserItemID()), json);
		}


		public void Init(IBackendHandler backendHandler)
		{
			this.backendHandler = backendHandler;
			this.LoadBatchData();
			this.batchStarted = false;
			this.StartBatch();
		}

		public void AddPurchaseTransaction(string url, string productId, string verificationBody, IWWW2_HttpMethod httpMethod, string[] args = null){
			this.batchData.Add (new BatchData () { url = url, 
								productId = productId, 
								verificationBody = verificationBody,
								httpMethod = httpMethod,
								args = args  });
			this.SaveBatchData ();
			this.StartBatch();
		}



	}
}
