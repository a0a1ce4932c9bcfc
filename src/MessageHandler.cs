using UnityEngine;

public class MessageHandler : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	/// <summary>
	/// Default accepts every message; subclasses override to handle or reject data.
	/// </summary>
	public virtual bool MessageReciever(MessageData data)
	{
		return true;
	}
}
