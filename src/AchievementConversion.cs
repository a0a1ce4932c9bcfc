/*
 * Builds achievement objects from an app-supplied XML definition, overlays the player's saved
 * progress from a user file, and writes that progress back. LoadAchievementFromApp turns each
 * definition node into an achievement with its event list. LoadAchievementStatusData then reads
 * AchievementStatus.xml into a dictionary keyed by achievement id and copies saved flags, points
 * and ignore values onto the matching achievements and events in place. SaveAchievementStatusData
 * writes those same fields back to that file. Definitions must be loaded first, because saved
 * status is applied only to ids that already exist in the definition list; saved entries with no
 * match are ignored.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

public static class AchievementConversion
{

	public const string ACHIEVEMENTSTATUS_FILEPATH = "AchievementStatus.xml";
	public static List<AbstractAchievement> LoadAchievementFromApp (XmlDocument xml)
	{
		List<AbstractAchievement> achievementList = new List<AbstractAchievement> ();

		// Achievement elements are the children of the first child of the document's second
		// top-level node, so the document needs at least two top-level nodes or the indexer
		// throws.
		XmlNodeList achievementNodeList = xml.ChildNodes [1].ChildNodes [0].ChildNodes;
		foreach (XmlNode node in achievementNodeList) {
			AbstractAchievement achievement = ConvertXmlNodeToData (node);
			achievementList.Add (achievement);
		}

		return achievementList;
	}

	public static List<AbstractAchievement> LoadAchievementStatusData (List<AbstractAchievement> achievementList)
	{
		List<AbstractAchievement> finalResultList = new List<AbstractAchievement> ();


		// Returns an empty dictionary when no status file has been saved yet, so the loop below
		// then changes nothing.
		Dictionary<string, AbstractAchievement> achievementEventDataDictionary = LoadAchievementEvenDataToDictionary ();

		foreach (AbstractAchievement achievement in achievementList) {

			if (achievementEventDataDictionary.ContainsKey (achievement.Id)) {
				AbstractAchievement achievementEvenDataCollection = achievementEventDataDictionary [achievement.Id];

				// Events are matched by numeric Id within the matching achievement. An event with
				// no saved entry keeps the values set when the definition was loaded.
				achievement.IsFinishUpdateToGoogleService = achievementEvenDataCollection.IsFinishUpdateToGoogleService;

				//Load EventData Status
				foreach (AchievementEventData currentEvent in achievement.AchievementEventList) {
					//Find event data
					AchievementEventData temp = achievementEvenDataCollection.AchievementEventList.FirstOrDefault (e => {
						return e.Id == currentEvent.Id;
					});

					if (temp != null) {
						currentEvent.CurrentPoint = temp.CurrentPoint;
						currentEvent.IsSaveToGoogle = temp.IsSaveToGoogle;
						currentEvent.SetIgnoreValue (temp.GetIgnoreValueString());
					}

				}
				// Called only for achievements that had a saved status entry.
				achievement.UpdateAchievementStatus ();
			}

		}

		// The list passed in is mutated in place and returned, so the caller gets the same objects
		// back.
		finalResultList = achievementList;

		return finalResultList;
	}
			
	public static void SaveAchievementStatusData(List<AbstractAchievement> achievementList){
		XmlDocument xmlDoc = new XmlDocument (); 
		// The root element and each per-achievement child share the name AchievementStatus. The
		// loader reads only the root's children, so the two do not clash.
		xmlDoc.LoadXml ("<AchievementStatus />"); 
		XmlNode achievementStatusNode = xmlDoc ["AchievementStatus"];

		foreach (AbstractAchievement achievement in achievementList) {

			achievementStatusNode.AppendChild ( ConvertAchievementStatusToXmlChild(achievement, xmlDoc));
		}
		xmlDoc.AppendChild (achievementStatusNode);

		// Writes to the same path that LoadAchievementEvenDataToDictionary reads.
		FileManager.SaveUserFile ( ACHIEVEMENTSTATUS_FILEPATH , xmlDoc.OuterXml , false , string.Empty , null , false );
	}




	#region Convert Method --->

	private static AbstractAchievement ConvertXmlNodeToData(XmlNode node){
		AbstractAchievement achievement;
		// The type comes from the node's first child, whatever its element name. Both branches
		// create a NormalAchievement, so every type, known or not, is loaded as one.
		switch (node.ChildNodes[0].InnerText.ToLowerInvariant()) {
		case "normalachievement":
			achievement = new NormalAchievement ();
			break;
		default:
			achievement = new NormalAchievement ();
			break;
		}

		// Each named lookup returns null for a missing element, and reading InnerText then throws,
		// so Id, Name, Description and EventDataList are required.
		achievement.Id = node ["Id"].InnerText;
		achievement.AchievementName = node ["Name"].InnerText;
		achievement.Description = node ["Description"].InnerText;
		achievement.AchievementType = node.ChildNodes [0].InnerText.ToLowerInvariant ();
		achievement.AchievementEventList = ConvertXmlNodeListToAchievementEventDataList ( node["EventDataList"].ChildNodes );

		return achievement;
	}
	private static List<AchievementEventData> ConvertXmlNodeListToAchievementEventDataList(XmlNodeList nodeList){
		List<AchievementEventData> eventDataList = new List<AchievementEventData> ();
		foreach (XmlNode node in nodeList) {
			eventDataList.Add ( ConvertXmlNodeToAchievementEventData ( node ) );
		}
		return eventDataList;
	}

	private static AchievementEventData ConvertXmlNodeToAchievementEventData(XmlNode eventNode){
		AchievementEventData eventData = new AchievementEventData ();

		// Convert.ToInt32 throws on text that is not numeric, so EventId and GoalPoint must be
		// plain integers.
		eventData.Id = Convert.ToInt32 ( eventNode ["EventId"].InnerText );
		eventData.Name = eventNode ["EventName"].InnerText;
		eventData.EventDataType = AchievementEventDefinition.GetEventDataTypeByName ( eventNode ["EventType"].InnerText );

		// An empty EventValue leaves the event value untouched.
		if (eventNode ["EventValue"].InnerText != string.Empty) {
			eventData.SetEventValue ( eventNode ["EventValue"].InnerText );
		}

		eventData.GoalPoint = Convert.ToInt32(eventNode ["GoalPoint"].InnerText);

		// A missing IsRejectDuplicateData element means false. If present, its text must be "true"
		// or "false" in any case, or Convert.ToBoolean throws.
		if (eventNode ["IsRejectDuplicateData"] == null) {
			eventData.IsRejectDuplicateData = false;
		} else {
			eventData.IsRejectDuplicateData = Convert.ToBoolean ( eventNode ["IsRejectDuplicateData"].InnerText );
		}
		// A missing IgnoreValue element sets an empty ignore value, and an empty one changes
		// nothing. Only non-empty text also records the original ignore string.
		if (eventNode ["IgnoreValue"] == null) {
			eventData.SetIgnoreValue (string.Empty);
		} else if (eventNode ["IgnoreValue"].InnerText != string.Empty) {
			eventData.SetIgnoreValue ( eventNode ["IgnoreValue"].InnerText );
			eventData.SetOriginalIgnoreString ( eventNode ["IgnoreValue"].InnerText );
		}


		return eventData;
	}

	/// <summary>
	/// Produces one AchievementStatus element holding Id, IsFinishUpdateToGoogleService and an
	/// EventStatus list; the loader reads back exactly these element names.
	/// </summary>
	private static XmlNode ConvertAchievementStatusToXmlChild(AbstractAchievement achievement, XmlDocument xmlDoc){
		XmlNode achievementStatusNode = xmlDoc.CreateElement ("AchievementStatus");

		achievementStatusNode.AppendChild ( xmlDoc.CreateElement ("Id") ).InnerText = achievement.Id;
		// bool.ToString gives "True" or "False", which Convert.ToBoolean accepts when the file is
		// read back.
		achievementStatusNode.AppendChild ( xmlDoc.CreateElement ("IsFinishUpdateToGoogleService") ).InnerText = achievement.IsFinishUpdateToGoogleService.ToString();
		achievementStatusNode.AppendChild ( ConvertAchievementEventStatusToXmlChild( achievement.AchievementEventList ,xmlDoc ) );

		return achievementStatusNode;
	}
	/// <summary>
	/// Each Event element stores only Id, CurrentPoint, IsSaveToGoogle and IgnoreValue. Definition
	/// fields such as GoalPoint are not saved and always come from the app XML.
	/// </summary>
	private static XmlNode ConvertAchievementEventStatusToXmlChild(List<AchievementEventData> eventList , XmlDocument xmlDoc){
		XmlNode eventStatusListNode = xmlDoc.CreateElement ("EventStatus");
		foreach (AchievementEventData eventData in eventList) {
			XmlNode eventStatusNode = eventStatusListNode.AppendChild ( xmlDoc.CreateElement ("Event"));
			eventStatusNode.AppendChild ( xmlDoc.CreateElement ("Id") ).InnerText = eventData.Id.ToString();
			eventStatusNode.AppendChild ( xmlDoc.CreateElement ("CurrentPoint") ).InnerText = eventData.CurrentPoint.ToString();
			eventStatusNode.AppendChild ( xmlDoc.CreateElement ("IsSaveToGoogle") ).InnerText = eventData.IsSaveToGoogle.ToString();
			eventStatusNode.AppendChild ( xmlDoc.CreateElement ("IgnoreValue") ).InnerText = eventData.GetIgnoreValueString();
			eventStatusListNode.AppendChild ( eventStatusNode );
		}
		return eventStatusListNode;
	}

	/// <summary>
	/// Loads the achievement even data to dictionary.
	/// </summary>
	/// <returns>The achievement even data to dictionary.</returns>
	private static Dictionary<string , AbstractAchievement> LoadAchievementEvenDataToDictionary () {
		Dictionary<string , AbstractAchievement> eventAchievementDictionary = new Dictionary<string, AbstractAchievement> ();

		string serializedData = FileManager.LoadUserFile(ACHIEVEMENTSTATUS_FILEPATH);
		if (string.IsNullOrEmpty(serializedData)){
			return eventAchievementDictionary;
		}

		XmlDocument xmlDoc = new XmlDocument(); 
		// A null resolver stops the parser from fetching external resources such as DTDs while
		// loading the user file.
		xmlDoc.XmlResolver = null;


		xmlDoc.LoadXml (serializedData); 
		if (xmlDoc != null) {
			// Reads the children of the first top-level node. A file written by
			// SaveAchievementStatusData has no XML declaration, so that node is the
			// AchievementStatus root.
			foreach (XmlNode achievementNode in xmlDoc.ChildNodes[0]) {
				AbstractAchievement achievement = new NormalAchievement ();
				List<AchievementEventData> achievementEventDataList = new List<AchievementEventData>();

				string achievementId = achievementNode ["Id"].InnerText;
				bool isFinishUpdateToService = Convert.ToBoolean ( achievementNode ["IsFinishUpdateToGoogleService"].InnerText );
				achievement.Id = achievementId;
				achievement.IsFinishUpdateToGoogleService = isFinishUpdateToService;

				foreach (XmlNode eventNode in achievementNode ["EventStatus"].ChildNodes) {
					AchievementEventData eventData = new AchievementEventData ();
					eventData.Id = Convert.ToInt32 ( eventNode ["Id"].InnerText );
					eventData.CurrentPoint = Convert.ToInt32 ( eventNode ["CurrentPoint"].InnerText );
					eventData.IsSaveToGoogle =  Convert.ToBoolean ( eventNode ["IsSaveToGoogle"].InnerText );
					// Unlike the definition loader, this requires an IgnoreValue element for every
					// event; a missing one throws.
					if (eventNode ["IgnoreValue"].InnerText != string.Empty) {
						eventData.SetIgnoreValue (eventNode ["IgnoreValue"].InnerText);
					}
					achievementEventDataList.Add (eventData);
				}
				achievement.AchievementEventList = achievementEventDataList;


				// If the file repeats an achievement id, the first entry wins and later ones are
				// skipped.
				if (!eventAchievementDictionary.ContainsKey (achievementId)) {
					eventAchievementDictionary.Add (achievementId, achievement);
				}
			}
		}

		return eventAchievementDictionary;
	}
	#endregion

}
