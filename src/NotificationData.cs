/*
 * A plain property bag for one notification: title, content, index, ID and a time count.
 */
using System;
using UnityEngine;

public class NotificationData
{	
	public NotificationData()
	{
	}
	
	public string Title {get;set;}
	public int Index {get;set;}
	public long Id {get;set;}
	public string Content {get;set;}
	public int TimeCount {get;set;}
	
}
