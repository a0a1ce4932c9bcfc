/*
 * Serializable pair linking a name to its EnvironmentalSound component instance.
 */
using UnityEngine;

[System.Serializable]
public class BaseEnvSound
{
	public string Name;
	public EnvironmentalSound envSound;
}
