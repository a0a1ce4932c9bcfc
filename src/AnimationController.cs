/*
 * Gives every child Animation that has a clip a start time of Offset and a random speed between
 * SpeedMin and SpeedMax. When doRandomInvoke is set, it replays them all after random delays, and
 * each replay schedules the next one.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour 
{
    public float SpeedMin = 1f;
    public float SpeedMax = 2f;
	public float Offset;
	public bool doRandomInvoke = false;
	public float randomInvokeMin = 1.5f;
	public float randomInvokeMax = 3.5f;
	private Animation[] anims;
    
	void Start()
	{
        anims = transform.GetComponentsInChildren<Animation>();
        foreach (var a in anims)
        {
            if (a.clip == null)
                continue;
            a[a.clip.name].time = Offset;
            a[a.clip.name].speed = Random.Range(SpeedMin,SpeedMax);
        }
        if (doRandomInvoke)
            Invoke("interval", Random.value * (randomInvokeMax - randomInvokeMin) + randomInvokeMin);
	}
	
	void interval()
	{
        foreach (var a in anims)
        {
            if (a.clip == null)
                continue;
            a.Play();
        }
		Invoke("interval", Random.value * (randomInvokeMax - randomInvokeMin) + randomInvokeMin);
	}
}
