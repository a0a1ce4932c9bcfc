/*
 * Marks a rectangular spawn area by two corner objects, in the parent's local space. Arrange runs
 * on Awake and sorts the corner coordinates, so MinPosition and MaxPosition hold the smaller and
 * larger values. CreateDefault builds both corners as children.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour {

	public GameObject spawnCorner1; //bottom left
	public GameObject spawnCorner2; //top right

	// Use this for initialization
	void Awake () 
	{
		Arrange ();
	}

	/// <summary>
	/// Arranges the corners.  
	/// Corner1 will take the bottom left, Corner2 will have top right
	/// </summary>
	public void Arrange()
	{
		if (spawnCorner1 != null && spawnCorner2 != null)
		{
			// Example: corners at (5, -2) and (1, 4) become (1, -2) and (5, 4); z is reset to 0.
			float newX = Mathf.Min (spawnCorner1.transform.localPosition.x, spawnCorner2.transform.localPosition.x);
			float newY = Mathf.Min (spawnCorner1.transform.localPosition.y, spawnCorner2.transform.localPosition.y);

			float r_newX = Mathf.Max (spawnCorner1.transform.localPosition.x, spawnCorner2.transform.localPosition.x);
			float r_newY = Mathf.Max (spawnCorner1.transform.localPosition.y, spawnCorner2.transform.localPosition.y);

			spawnCorner1.transform.localPosition = new Vector3 (newX, newY, 0);
			spawnCorner2.transform.localPosition = new Vector3 (r_newX, r_newY, 0);
		}
	}
	
	public Vector3 MinPosition { get { return spawnCorner1.transform.localPosition; } }

	public Vector3 MaxPosition { get { return spawnCorner2.transform.localPosition; } }

	public void CreateDefault(float screenHeight)
	{
		float mainCameraOrthoHeight = 0.5f * screenHeight;

		spawnCorner1 = new GameObject ();

		spawnCorner1.transform.parent = transform;
		spawnCorner1.name = "Point1";
		spawnCorner1.transform.localScale = Vector3.one;
		spawnCorner1.transform.localPosition = new Vector3(-300, mainCameraOrthoHeight + 50, 0);

		spawnCorner2 = new GameObject ();
		
		spawnCorner2.transform.parent = transform;
		spawnCorner2.name = "Point2";
		spawnCorner2.transform.localScale = Vector3.one;
		spawnCorner2.transform.localPosition = new Vector3(300, mainCameraOrthoHeight + 50, 0);
	}
}
