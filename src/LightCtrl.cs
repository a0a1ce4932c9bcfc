/*
 * Sets a "_Light" shader float on a set of materials: while playing, Update maps the camera's
 * centre height through the scaled caveArea band into darkRange and eases toward it, and outside
 * play mode OnValidate writes testValue for preview.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class LightCtrl : MonoBehaviour {

	[SerializeField] Material[] darkMats;
	[SerializeField] tk2dCamera mainCam;

	[SerializeField] Vector2 darkRange;
	[SerializeField] Vector2 caveArea;

	[SerializeField, Range(0, 3)] float testValue;

	float darkValue,
		  darkTarget;
	List<Material> darkMatsInstance;

	bool isEditor = false;

	void Start() {
		if (!Application.isPlaying)
			return;

        if(isEditor)
		    ReassignMaterials();
	}

	void ReassignMaterials() {
        if (!Application.isPlaying)
            return;

        darkMatsInstance = new List<Material>();
		Renderer[] renders = (Renderer[])FindObjectsOfType(typeof(Renderer));

		foreach (var mat in darkMats) {
			var instance = new Material(mat);

			darkMatsInstance.Add(instance);

			foreach (var render in renders) {
				if (render.sharedMaterial == mat)
					render.sharedMaterial = instance;
			}
		}
	}

	void Update() {
        if (!Application.isPlaying)
            return;

        var pos = mainCam.GetCenterPoint();

		// Mathf.Lerp clamps the fraction to 0..1, so with caveArea (2, 12), APP_SCALE 1 and camera
		// y 7 the fraction is 0.5 and the target is darkRange's midpoint; heights outside the band
		// hold the nearer end.
		darkTarget = Mathf.Lerp(darkRange.x, darkRange.y, 
							(pos.y - (caveArea.x * Main.APP_SCALE)) / ((caveArea.y * Main.APP_SCALE) - (caveArea.x * Main.APP_SCALE)));

		// Each frame closes 1/25 of the remaining gap, so the easing speed depends on frame rate.
		darkValue += (darkTarget - darkValue) / 25;

		var mats = isEditor ? darkMatsInstance : new List<Material>(darkMats);
		foreach (var mat in mats)
			mat.SetFloat("_Light", darkValue);
	}

	void OnValidate() {
		if (Application.isPlaying)
			return;

		foreach (var mat in darkMats)
			mat.SetFloat("_Light", testValue);
	}
}
