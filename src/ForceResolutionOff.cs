/*
 * At start, clears forceResolutionInEditor on this object's tk2dCamera.
 */
using UnityEngine;

public class ForceResolutionOff : MonoBehaviour
{
	private void Start()
	{
		base.GetComponent<tk2dCamera>().forceResolutionInEditor = false;
	}
}
