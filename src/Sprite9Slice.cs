/*
 * Builds a nine-piece sprite frame while editing. If all nine sprites are set and the object has
 * fewer than nine children, its children are destroyed and nine SpriteRenderer children are made
 * in a 3×3 grid, indexed row by row. Resize stretches the edges and centre by Width and Height
 * relative to the centre sprite's size. UpdatePosition then places the columns and rows using the
 * first corner's size plus those spans, and Commit runs both steps on demand.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Sprite9Slice : MonoBehaviour {
	public float Width;
	public float Height;
	private float baseWidth;
	private float baseHeight;
	
	public Sprite[] sps = new Sprite[9];
	public Transform[] Sliceds = new Transform[9];


	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnGUI(){
		// In play mode nothing is rebuilt or laid out here.
		if (Application.isPlaying){
			return;
		}
		
		if (sps != null && sps.Length == 9 && sps[8] != null){
			// Create Sprites //
			if (transform.childCount < 9){
				// Destroy Sliceds
				while (transform.childCount > 0){
					Transform SlicedImage = transform.GetChild(0);
					SlicedImage.parent = null;
					DestroyImmediate(SlicedImage.gameObject,true);
				}
				
				for (int i = 0; i < 9; i++){
					// Create GameObject
					GameObject myGO = new GameObject("Sprite "+i);
					SpriteRenderer spr = myGO.AddComponent<SpriteRenderer>();
					spr.sprite = sps[i];
					Debug.Log ("Item "+i+" "+myGO.name);
					myGO.transform.parent = this.transform;
					Sliceds[i] = myGO.transform;
					// Starting grid spot only, at column i%3 and row i/3; UpdatePosition
					// overwrites it in the same call.
					myGO.transform.localPosition = new Vector3(sps[i].rect.width*(i%3),-sps[i].rect.height*(int)(i/3f),0);
					myGO.transform.localScale = Vector3.one;
				}
				baseWidth = sps[4].rect.width;
				baseHeight = sps[4].rect.height;
				
				Debug.Log ("Base Width "+baseWidth);
			}
		}
		
		// Multiple //
		Resize ();
		UpdatePosition ();
	}
	
	
	public void Commit(){
		Resize ();
		UpdatePosition();
	}
	
	void Resize(){
		if (Sliceds == null || Sliceds.Length != 9 || Sliceds[8] == null){
			return;
		}
		
		// Scale is the target size over the centre sprite's pixel size: a Width of 200 on a
		// 50-wide centre gives scaleX 4.
		float scaleX = Width/sps[4].rect.width;
		float scaleY = Height/sps[4].rect.height;
		
		Sliceds[1].localScale = Sliceds[7].localScale = new Vector3(scaleX,1,1);
		Sliceds[3].localScale = Sliceds[5].localScale = new Vector3(1,scaleY,1);
		Sliceds[4].localScale = new Vector3(scaleX,scaleY,1);
	}
	
	
	void UpdatePosition(){

		if (Sliceds == null || Sliceds.Length != 9 || Sliceds[8] == null){
			return;
		}
		
		for (int i = 0; i < 9; i++){
			float posX = 0;
			float posY = 0;

			Rect CurrentSprite = Sliceds[0].GetComponent<SpriteRenderer>().sprite.rect;

			// PosX //
			switch (i){
				case 1: case 4: case 7:
					posX = CurrentSprite.width;
				break;
				
				case 2: case 5: case 8:
					posX = CurrentSprite.width+Width;
				break;
			}

			// posY //
			if (i == 3 || i == 4 || i == 5){
				posY = CurrentSprite.height;
			}
			if (i == 6 || i == 7 || i == 8){
				posY = CurrentSprite.height+Height;
			}

			
			Sliceds[i].transform.localPosition = new Vector3(posX,-posY,0);
		}
	}
}
