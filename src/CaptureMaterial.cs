/*
 * Only exposes a public material field for other code or the Inspector to set.
 */
using UnityEngine;

public class CaptureMaterial : MonoBehaviour {

	public Material TempMaterial;
}
