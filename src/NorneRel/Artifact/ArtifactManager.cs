/*
 * Fetches remote config artifacts by ID and revision from the Artifact server and hands successful
 * responses to a subclass for caching. Each request is tracked as a private ArtifactNode from its
 * start until its callback. The backend handler property must be set before any request.
 * Subclasses supply LoadCachedConfig and SaveUpdatedConfig.
 */
using System;
using System.Net;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Artifact
{
	public abstract class ArtifactManager
	{
		public IBackendHandler backendHandler
		{
			private get;
			set;
		}

		private List<ArtifactNode> _NodesInWork = new List<ArtifactNode> ();

		/// <summary>
		/// Counts requests started but not yet answered, whatever their eventual status code.
		/// </summary>
		public int NodesInWorkCount { get { return _NodesInWork.Count; } }

		public void CheckConfig (string id, string revision)
		{
			UpdateConfig (id, revision);
		}

		public string LoadConfig (string id, string revision)
		{
			// The cached copy is read right after the request starts, so it holds the new revision
			// only if the backend completes the request before MakeBackendRequest returns.
			UpdateConfig (id, revision);

			return LoadCachedConfig (id, revision);
		}
		public abstract string LoadCachedConfig(string id, string revision);
		
		private void UpdateConfig (string id, string revision)
		{
			var node = new ArtifactNode(id, revision);

			_NodesInWork.Add (node);
			node.TryUpdateData (DataRequestComplete, backendHandler);
		}

		// Callback for the finished request
		private void DataRequestComplete (ArtifactNode node, HttpStatusCode code)
		{
			// check if the requested came back with ok status code
			if (code == HttpStatusCode.OK)
			{
				// Non-OK responses skip parsing, but the node is still dropped from the in-work
				// list afterwards.
				var jsonObj = new JSONObject(node.Data);

				var revisionObj = jsonObj.GetField("revision");
				var configObj = jsonObj.GetField("config");

				// A response must carry both a revision and a config field; otherwise nothing is
				// saved.
				if (revisionObj == null || configObj == null)
				{
					Debug.LogError("[Services][Artifact] Artifact request failed: Unsupported response format");
				}
				else
				{
					var revisionStr = revisionObj.str;
					// beware: string in json object start with '"' and end with '"' while unity editor log them as well
					var configStr = configObj.ToString();
					// Call cache system
					OnConfigUpdated(node.ID, revisionStr, configStr);
				}
			}

			// remove node from _NodesInWork
			_NodesInWork.Remove(node);
		}

		private void OnConfigUpdated(string id, string revision, string data)
		{
			SaveUpdatedConfig(id, revision, data);
		}
		public abstract void SaveUpdatedConfig(string id, string revision, string new_data);

		private class ArtifactNode
		{
			public ArtifactNode(string id, string revision)
			{
				_Id = id;
				_Revision = revision;
			}

			public string ID { get { return _Id; } }

			public string Revision { get { return _Revision; } }

			public string Data { get { return _Data; } }

			public void TryUpdateData(Action<ArtifactNode, HttpStatusCode> callback, IBackendHandler backendHandler)
			{
				_Callback = callback;
				backendHandler.MakeBackendRequest(FormRequest(_Id, _Revision), OnRequestComplete);
			}

			private string FormRequest(string id, string revision)
			{
				string url = ServicesConfig.inst.GetURL (ServicesConfigData.Server.Artifact);
				// For ID shop and revision 7 the request goes to the Artifact base URL followed by
				// /shop/config?client_revision=7.
				url += "/" + id + "/config?client_revision=" + revision;
				return url;
			}

			private void OnRequestComplete (BackendResult result)
			{
				// update _Data
				if (_Callback != null)
				{
					// The body is stored before the callback so DataRequestComplete can read it
					// through Data.
					_Data = result.Body;
					_Callback(this, result.StatusCode);
				}
			}

			private string _Id;
			private string _Revision;
			private string _Data;
			private Action<ArtifactNode, HttpStatusCode> _Callback;
		}
	}
}
