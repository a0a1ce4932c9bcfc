/*
 * Holds one incoming friend request as RequestCenter uses it. It also converts between the enums
 * and the type strings stored on the backend, where Heart is written "Ticket" and MapPiece
 * "Passport". Both parsers default to Heart and Ask when nothing matches.
 */
using System.Linq;
namespace NorneRel.Request
{
	public class RequestData
	{
		public string requestId;
		public string fromSocialId;
		public int levelId;
		public ItemType itemType;
		public RequestActionType actionType;
		public string[] duplcatedRequestIds;
		public string extra;

		public enum RequestActionType
		{
			Ask,
			Send
		}

		public enum ItemType
		{
			MoreMove,
			Heart,
			MapPiece,
			Invite,
			General
		}

		/// <summary>
		/// Checks substrings in a fixed order, so "SendMoreMove" gives MoreMove and "AskPassport"
		/// gives MapPiece. This matches the strings built by GetRequestString.
		/// </summary>
		public static ItemType GetItemType(string data)
		{

			if (data.Contains("MoreMove"))
				return ItemType.MoreMove;
			if(data.Contains("Ticket"))
				return ItemType.Heart;
			if(data.Contains("Passport"))
				return ItemType.MapPiece;
			if(data.Contains("General"))
				return ItemType.General;
			if(data.Contains("Invite"))
				return ItemType.Invite;

			return ItemType.Heart;
		}

		public static RequestActionType GetActionType(string data)
		{
			if (data.Contains("Ask"))
				return RequestActionType.Ask;
			if(data.Contains("Send"))
				return RequestActionType.Send;

			return RequestActionType.Ask;
		}

		public static string GetItemTypeRequestString(ItemType item)
		{
			if (item == ItemType.Heart)
				return "Ticket";
			if (item == ItemType.MapPiece)
				return "Passport";

			return item.ToString();
		}

		/// <summary>
		/// Action first, then item: (Ask, MapPiece) gives "AskPassport", which the two parsers map
		/// back to the same pair.
		/// </summary>
		public static string GetRequestString (RequestActionType action, ItemType item)
		{
			string itemString = GetItemTypeRequestString(item);
			string actionString = action.ToString ();

			return actionString + itemString;
		}
	}

}
