/*
 * Handles friend requests between the social platform and the game backend. Incoming messages are
 * fetched from the backend and reduced to one RequestData for each sender, level and type. Every
 * outgoing send or ask goes through the social helper first; the request ids it returns are then
 * posted to the backend as "requestId_friendId" message ids. Any acknowledgements in a post are
 * also deleted through the social helper. SetItemIds must be called before any send or ask method,
 * because those methods read itemIdDict.
 */
using System.Collections.Generic;
using JsonFx.Json;
using System.Linq;
using System;

namespace NorneRel.Request
{

	public class RequestCenter
	{
		private ISocialHelper socialHelper;
		private IBackendHandler backendHandler;
		private List<RequestData> messageDataList;
		private Action<bool> acceptSendRequestCallback;

		private List<RequestData> requestList;

		private Dictionary<string, string> itemIdDict;

		public RequestCenter (ISocialHelper socialHelper, IBackendHandler backendHandler)
		{
			this.socialHelper = socialHelper;
			this.backendHandler = backendHandler;
		}

		public void SetItemIds(Dictionary<string, string> itemIdDict)
		{
			// Copies the map so that later changes to the caller's dictionary do not affect item
			// lookups.
			this.itemIdDict = new Dictionary<string, string> (itemIdDict);
		}

		/// <summary>
		/// A failed backend call gives the callback an empty list, so callers never get null.
		/// </summary>
		public void GetMessage(Action<List<RequestData>> callback)
		{
			backendHandler.MakeBackendRequest (
				BackendURL.Messages,
				new BackendCallback (delegate(BackendResult result) {

					if(!result.Success)
					{
						callback(new List<RequestData>());
						return;
					}

					var data = JsonReader.Deserialize<GetRequestData>(result.Body);

					var list = convertGetRequestDataToReqestList(data);

					callback(list);


				})
			);

		}

		/// <summary>
		/// A failed call, or a body without "messageCount", reports 0.
		/// </summary>
		public void GetMessageCount(Action<int> callback)
		{
			backendHandler.MakeBackendRequest (
				BackendURL.MessageCount,
				new BackendCallback (delegate(BackendResult result) {

					if(!result.Success)
					{
						callback(0);
						return;
					}

					var data = JsonReader.Deserialize(result.Body) as System.Collections.IDictionary;

					if(data.Contains("messageCount"))
					{
						callback((int)data["messageCount"]);
					}
					else
					{
						
						callback(0);
					}
				})
			);
		}

		public void AcceptSendRequest(List<RequestData> requestList, Action<bool, string[]> callback)
		{
			// Only Send entries are acknowledged here; Ask entries in the same list are ignored.
			var sendRequests = requestList.Where (m => m.actionType == RequestData.RequestActionType.Send);

			// With no Send requests there is nothing to acknowledge.
			if(sendRequests.Count() == 0)
			{
				callback(true, new string[0]);
				return;
			}

			var data = new PostRequestData ();
			var messageIds = new List<string>();
			foreach(var m in sendRequests)
			{
				// Message ids use the same "requestId_friendId" form as the ids created when
				// sending.
				string messageId = m.requestId + "_" +  m.fromSocialId;
				messageIds.Add (messageId);
				data.acknowledgements.Add (m.requestId);
				// Duplicate ids are acknowledged too, so every copy of a grouped message is
				// cleared on the backend and deleted socially.
				data.acknowledgements.AddRange (m.duplcatedRequestIds);
			}

			post (data, new BackendCallback (delegate(BackendResult result) {

				callback(result.Success, messageIds.ToArray());

			}));
		}

		/// <summary>
		/// Answers ask requests one group at a time and returns the combined result. A group is all
		/// Ask entries with the first entry's item type and level. For example, asks A(Heart, level
		/// 3), B(Heart, level 3) and C(MoreMove, level 5) lead to one send of Heart to A and B,
		/// then a recursive send of MoreMove to C. The callback then gets the success of both ANDed
		/// together and the ids of A, B and C. With no Ask entry, the result is false with no ids.
		/// </summary>
		public void AcceptAskRequest(List<RequestData> requestList, Action<bool, string[]> callback)
		{
			var request = requestList.Find (m => m.actionType == RequestData.RequestActionType.Ask);
			var messageIds = new List<string> ();

			if(request == null)
			{
				callback(false, messageIds.ToArray());
				return;
			}

			var sameRequest = requestList.FindAll (m => m.actionType == RequestData.RequestActionType.Ask && m.itemType == request.itemType && m.levelId == request.levelId);
			// Removes the group from the caller's list; this is what lets the recursion end, and
			// the caller sees the list shrink.
			requestList.RemoveAll (m => sameRequest.Contains(m));

			var acknowledgements = new List<string> ();
			var friendIds = new List<string> ();
			foreach(var m in sameRequest)
			{
				string messageId = m.requestId + "_" + m.fromSocialId;
				messageIds.Add (messageId);
				acknowledgements.Add (m.requestId);
				acknowledgements.AddRange (m.duplcatedRequestIds);
				friendIds.Add (m.fromSocialId);
			}

			// The acknowledgements go with the send, so post clears the answered asks. The ids
			// passed back are those of the accepted incoming messages.
			SendToFriend (request.itemType, delegate(bool success, string[] messageList) {

				if(requestList.Exists (m => m.actionType == RequestData.RequestActionType.Ask))
				{
					AcceptAskRequest(requestList, delegate(bool restSuccess, string[] restIds) {
						callback(success && restSuccess, messageIds.Concat(restIds).ToArray());
					});
				}
				else
				{
					// The message ids of all groups are reported with the combined send result.
					callback(success, messageIds.ToArray());
				}

			}, request.levelId, friendIds.ToArray(), acknowledgements.ToArray());

		}

		/// <summary>
		/// An item type with no mapped id is sent with an empty item id. When friendIds is null,
		/// the social helper decides who receives the item. The callback may be null.
		/// </summary>
		public void SendToFriend(RequestData.ItemType itemType, Action<bool, string[]> callback, int levelId = 0, string[] friendIds = null, string[] relatedRequestId = null, string extra = null)
		{
			//FB
			var title = "Send you a help";
			var actionType = RequestData.RequestActionType.Send;
			var messageIds = new List<string> ();

			string itemId = (!itemIdDict.ContainsKey (itemType.ToString ())) ? string.Empty : itemIdDict [itemType.ToString ()];
			// fids are the friends the request actually went to. Each friend gets one backend
			// record, and its type joins action and item: Send with Heart gives "SendTicket".
			socialHelper.SendItem (title, itemId, friendIds, delegate(bool success, string requestId, string[] fids) {
				if(success)
				{
					var data = new PostRequestData();
					foreach(string fid in fids)
					{
						var request = new PostRequest();
						string messageId = requestId + "_" + fid;
						messageIds.Add (messageId);
						request.fbRequestID = messageId;
						request.to = fid;
						request.levelID = levelId;
						request.type = RequestData.GetRequestString(actionType, itemType);
						request.extra = extra;
						data.requests.Add(request);
					}

					if(relatedRequestId != null)
					{
						// Replaces the empty acknowledgement list, so post also deletes these
						// related requests through the social helper.
						data.acknowledgements = relatedRequestId.ToList();
					}

					//backend
					post(data, new BackendCallback (delegate(BackendResult result) {

						if(callback != null)
						{
							callback(result.Success, messageIds.ToArray());
						}
					}));

				}
				else
				{
					if(callback != null)
					{
						// messageIds is still empty here, so a failure reports no ids.
						callback(false, messageIds.ToArray());
					}
				}
			}, string.Empty);
		}

		/// <summary>
		/// Each friend's level comes from the dictionary, so the social helper must only return
		/// friends that are among its keys, or the indexer throws.
		/// </summary>
		public void SendMoreMoveToFriend(Dictionary<string, int> friendsWithLevels, Action<bool, string[]> callback)
		{
			//FB
			var title = "Send you a help";
			var actionType = RequestData.RequestActionType.Send;
			RequestData.ItemType itemType = RequestData.ItemType.MoreMove;
			string itemId = (!itemIdDict.ContainsKey (itemType.ToString ())) ? string.Empty : itemIdDict [itemType.ToString ()];
			socialHelper.SendItem (title, itemId, friendsWithLevels.Keys.ToArray(), delegate(bool success, string requestId, string[] fids) {
				// On failure the callback receives no message ids.
				if(success)
				{
					var messageIds = new List<string> ();
					var data = new PostRequestData();
					foreach(string fid in fids)
					{
						var request = new PostRequest();
						string messageId = requestId + "_" + fid;
						messageIds.Add (messageId);
						request.fbRequestID = messageId;
						request.to = fid;
						request.levelID = friendsWithLevels[fid];
						request.type = RequestData.GetRequestString(actionType, itemType);
						data.requests.Add(request);
					}

					//backend
					post(data, new BackendCallback (delegate(BackendResult result) {

						if(callback != null)
						{
							callback(result.Success, messageIds.ToArray());
						}
					}));

				}
				else
				{
					if(callback != null)
					{
						callback(false, new string[0]);
					}
				}
			}, string.Empty);
		}


		/// <summary>
		/// Unlike the send methods, no friend list is passed: the social helper picks the
		/// recipients.
		/// </summary>
		public void AskFromFriend(RequestData.ItemType itemType, Action<bool, string[]> callback, int levelId = 0)
		{
			//FB
			var title = "Help needed";
			var actionType = RequestData.RequestActionType.Ask;

			string itemId = (!itemIdDict.ContainsKey (itemType.ToString ())) ? string.Empty : itemIdDict [itemType.ToString ()];
			socialHelper.AskItem (title, itemId, delegate(bool success, string requestId, string[] fids) {
				if(success)
				{
					var messageIds = new List<string> ();
					var data = new PostRequestData();
					foreach(string fid in fids)
					{
						var request = new PostRequest();
						string messageId = requestId + "_" + fid;
						messageIds.Add (messageId);
						request.fbRequestID = messageId;
						request.to = fid;
						request.levelID = levelId;
						request.type = RequestData.GetRequestString(actionType, itemType);
						data.requests.Add(request);
					}

					//backend
					post(data, new BackendCallback (delegate(BackendResult result) {

						if(callback != null)
						{
							callback(result.Success, messageIds.ToArray());
						}
					}));
				}
				else
				{
					if(callback != null)
					{
						// Failure passes null rather than an empty array, so callers must check
						// for it.
						callback(false, null);
					}
				}
			}, string.Empty);
		}

		/// <summary>
		/// Every message write goes through here as a POST to the messages endpoint. Social
		/// deletion of the acknowledged ids starts right after the backend request is issued and
		/// does not depend on its callback.
		/// </summary>
		private void post(PostRequestData data, BackendCallback callback)
		{
		
			backendHandler.MakeBackendRequest (
				BackendURL.Messages,
				callback,
				data,
				IWWW2_HttpMethod.POST
			);

			foreach(var ack in data.acknowledgements)
			{
				socialHelper.DeleteRequest (ack);
			}
		}

		private List<RequestData> convertGetRequestDataToReqestList(GetRequestData requestData)
		{
			var list = new List<RequestData> ();

			//Grouping friends who send the same item on the same level
			var groupRequest = requestData.messages.GroupBy (m => new {
				from = m.from,
				levelID = m.levelID,
				type = m.type
			});

			var uniqueRequest = groupRequest.Select(g => {
				return g.First ();
			}).ToList ();

			foreach(var getR in uniqueRequest)
			{
				var r = new RequestData ();
				r.requestId = getR.fbRequestID;
				r.actionType = RequestData.GetActionType(getR.type);
				r.itemType = RequestData.GetItemType (getR.type);
				r.fromSocialId = getR.from;
				r.levelId = getR.levelID;
				r.extra = getR.extra;

				var duplicatedRequests = requestData.messages.Where(m => m.from == getR.from && m.levelID == getR.levelID && m.type == getR.type).ToList();
				// Removes the kept message by reference, so only the other members of its group
				// stay as duplicates.
				duplicatedRequests.Remove (getR);
				r.duplcatedRequestIds = duplicatedRequests.Select (m => m.fbRequestID).ToArray();

				list.Add (r);

			}


			return list;



		}

		/// <summary>
		/// Body of a POST to the messages endpoint: new request records plus the ids to
		/// acknowledge.
		/// </summary>
		internal class PostRequestData : IJsonSerializable {
			public List<PostRequest> requests = new List<PostRequest>();
			public List<string> acknowledgements = new List<string>();
			public PostRequestData() {
			}

			public string ToJson()
			{
				return JsonWriter.Serialize (this);
			}
		}

		internal class PostRequest {
			public string fbRequestID;
			public string to;
			public string type;
			public int levelID;
			public string extra;
		}

		/// <summary>
		/// Shape of the JSON returned by a GET of the messages endpoint.
		/// </summary>
		internal class GetRequestData {
			public GetRequest[] messages;
		}

		internal class GetRequest {
			public string fbRequestID;
			public string from;
			public string type;
			public int levelID;
			public string extra;
		}


	}

}
