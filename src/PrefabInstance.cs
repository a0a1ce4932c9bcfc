/*
 * Holds a prefab reference; the component also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrefabInstance : MonoBehaviour
{
	public PrefabInstance()
	{
	}

	public GameObject prefab;
}
