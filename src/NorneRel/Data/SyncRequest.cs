/*
 * Base for sync requests that carry a payload, target, module ID and collaborator references, and
 * report back through OnComplete. The generic parameter names the concrete subclass, so the nested
 * Builder can create it with new T() and assign the protected setters directly. Callers chain
 * With... calls, call Build, then call Sync on the result. Each subclass overrides Sync to do its
 * work, set Successful and Result, and invoke OnComplete.
 */
using System;
using NorneRel.Data;

namespace NorneRel.Data
{

	public abstract class SyncRequest<T> : ISyncRequest where T : SyncRequest<T>, new()
	{

		public bool Successful { get; protected set; }

		public string Result { get; protected set; }

		public string ModuleID{ get; protected set; }

		/// <summary>
		/// Method that is called after the sync is complete
		/// </summary>
		/// <value>The on complete.</value>
		public Action<ISyncRequest> OnComplete{ get; protected set; }

		/// <summary>
		/// Subclasses must override this; calling the base version throws NotImplementedException.
		/// </summary>
		public virtual void Sync(){
			throw new NotImplementedException();
		}

		protected string URL{ get; set; }

		protected string Data{ get; set; }

		protected IDataCenter DataCenterRef{ get; set; }

		protected ILocalStorage LocalStorageRef{ get; set; }

		protected IBackendHandler BackendHandlerRef{ get; set; }

		protected SyncRequest()
		{
		}

		public class Builder
		{
			Action<ISyncRequest> onComplete;
			IDataCenter dataCenter;
			ILocalStorage localStorage;
			IBackendHandler backendHandler;

			/// <summary>
			/// Unset strings stay empty rather than null, while unset references and the callback
			/// stay null.
			/// </summary>
			string moduleID = string.Empty;
			string url = string.Empty;
			string data = string.Empty;
			string result = string.Empty;

			public Builder ()
			{
			}

			public SyncRequest<T>.Builder WithModuleID(string value){
				this.moduleID = value;
				return this;
			}

			public SyncRequest<T>.Builder WithURL(string value){
				this.url = value;
				return this;
			}

			public SyncRequest<T>.Builder WithData(string value){
				this.data = value;
				return this;
			}

			public SyncRequest<T>.Builder WithOnCompleteCallback(Action<ISyncRequest> value){
				this.onComplete = value;
				return this;
			}

			public SyncRequest<T>.Builder WithDataCenterReference(IDataCenter value){
				this.dataCenter = value;
				return this;
			}

			public SyncRequest<T>.Builder WithLocalStorageReference(ILocalStorage value){
				this.localStorage = value;
				return this;
			}

			public SyncRequest<T>.Builder WithBackendHandlerReference(IBackendHandler value){
				this.backendHandler = value;
				return this;
			}

			public SyncRequest<T>.Builder WithResult(string value){
				this.result = value;
				return this;
			}

			/// <summary>
			/// Each call creates a fresh T and copies the current builder values into it, so one
			/// builder can produce several independent requests.
			/// </summary>
			public ISyncRequest Build()
			{
				T syncRequestInstance = new T();
				syncRequestInstance.ModuleID = this.moduleID;
				syncRequestInstance.URL = this.url;
				syncRequestInstance.Data = this.data;
				syncRequestInstance.OnComplete = this.onComplete;
				syncRequestInstance.DataCenterRef = this.dataCenter;
				syncRequestInstance.LocalStorageRef = this.localStorage;
				syncRequestInstance.BackendHandlerRef = this.backendHandler;
				syncRequestInstance.Result = this.result;

				return syncRequestInstance;
			}

		}
	}
}
