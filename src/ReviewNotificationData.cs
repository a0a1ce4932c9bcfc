/*
 * Holds a review prompt's header, content, button labels, URL and a level.
 */
using UnityEngine;

public class ReviewNotificationData
{	
	public ReviewNotificationData()
	{
	}
	
	public string Url {get;set;}
	public int Level {get;set;}
	public string Header {get;set;}
	public string Content {get;set;}
	public string OkButton {get;set;}
	public string CancelButton {get;set;}
}
