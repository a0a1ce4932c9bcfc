using UnityEngine;
[RequireComponent(typeof(BoxCollider2D))]
public class Slider2 : MonoBehaviour {
	public enum SliderType{
		Vertical,
		Horizontal
	}
	public SliderType sliderType;
	public float MovingForce = 10;
	public float Friction = 0.85f;
	
	public float Top;
	public float Bottom;
	public bool IsValidClick = true;
	// Use this for initialization
	void Start () {
		
	}
	
	public void Init(float topPos, float bottomPos, Vector2 colliderSize, Vector2 colliderCenter){
		Bottom = topPos;
		Top = bottomPos + ((sliderType == SliderType.Vertical)?colliderSize.y:colliderSize.x);
		if (Top <= Bottom){
			enabled = false;
		}
		BoxCollider2D box = GetComponent<BoxCollider2D>();
		box.offset = colliderCenter;
		box.size = colliderSize;
		transform.localPosition = (sliderType == SliderType.Vertical) ? new Vector3(transform.localPosition.x, Bottom, transform.localPosition.z) : new Vector3(Bottom, transform.localPosition.y, transform.localPosition.z);
	}
	Vector3 startTouchPosition;
	Vector3 startMsgPosition;
	float tempDiff;
	
	float slidingForce = 0;
	float diffY = 0;
	float startMoveVelocity = 0;
	
	bool released = true;
	private bool touch = false;
	
	private int dragStopCount = 0;
	
	
	// Update is called once per frame
	void Update () {
		// While a finger is down the drag alone moves the slider, and momentum and spring-back
		// wait.
		if (touch) return;
		float posYonly = (sliderType == SliderType.Vertical)?transform.localPosition.y:transform.localPosition.x;

		//update position
		if (slidingForce!=0){
			//slow down the sliding force when out of the top or bottom bounds
			float posCal = (2 * slidingForce - startMoveVelocity) * Time.deltaTime;

			// slidingForce here is a velocity in units per second, set from the drag in
			// ProcessInputInt, and posCal is this frame's step.
			slidingForce -= posCal*Friction;
			// Overshooting a limit by more than 100 units reverses the velocity at 5% strength as
			// a small bounce, and the frame's step is dropped.
			if ((slidingForce > 0 && posYonly + posCal - 100 > Top) || (slidingForce < 0 && posYonly + posCal + 100 < Bottom)){
				startMoveVelocity = slidingForce = -slidingForce*0.05f;
				posCal = 0;
			}
			translate(posCal);
			//brake
			if (Mathf.Abs(slidingForce) < 0.1f) slidingForce=0;
		}else {
				//if the objects out of top or bottom bounds, move it smoothly 
				if (posYonly > Top + 10) translate(-MovingForce);						
				else if (posYonly < Bottom - 10) translate(MovingForce);			
		}
	}
	
	
	
	public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray){
		return ProcessInputInt(pressed, hold, released, ray) == 1;
	}
	public int ProcessInputInt(bool pressed, bool hold, bool released, Ray ray){
		if (!enabled) return 0;
		Vector2 touchPos = new Vector2(ray.origin.x, ray.origin.y);
		if (GetComponent<Collider2D>().OverlapPoint(touchPos))
		{
			if (pressed)
			{
				//store mouse and msg start position when player init touch
				touch = true;
				startTouchPosition = ray.origin; //mouse down position
				startMsgPosition = transform.localPosition; //msg start position when mouse down       
				IsValidClick = true;
			}else if (hold){
				float posYonly = (sliderType == SliderType.Vertical)?transform.localPosition.y:transform.localPosition.x;
								
				// Local shadows the field tempDiff; only this value is used for the drag.
				float tempDiff = (sliderType == SliderType.Vertical)?ray.origin.y - startTouchPosition.y:ray.origin.x - startTouchPosition.x;
				//if the objects out of top or bottom bounds, reduce msg speed
				if ((tempDiff > 0 && posYonly + tempDiff > Top) || (tempDiff < 0 && posYonly + tempDiff < Bottom))
				{
					// Past a limit the drag is damped to 10% and momentum is cleared, so release
					// there leaves only spring-back.
					tempDiff *= 0.1f;
					translate(tempDiff);
					startMoveVelocity = slidingForce = 0;
				}else{
					// Converts the frame's finger delta to units per second, so a release keeps
					// gliding at the speed of the last hold frame.
					float forceVal = tempDiff/Time.deltaTime;
					startMoveVelocity = slidingForce = forceVal;
					translate(tempDiff);
				}
				startTouchPosition = ray.origin;
				return 1;
			}else if (released){
				//reset drag stop counter
				dragStopCount = 0;
				
				// Same drag-versus-click threshold as Slider: sqrt(200 * APP_SCALE) units of total
				// travel.
				if ((startMsgPosition - transform.localPosition).sqrMagnitude > (200f * Main.APP_SCALE)){
					IsValidClick = false;
				}
			}
		}
		if (released) touch = false;
		return 0;
	}
	
	void translate(float diff){
		if (sliderType == SliderType.Vertical) 	transform.Translate(0, diff, 0);
		else if (sliderType == SliderType.Horizontal) transform.Translate(diff, 0, 0);
	}
}
