using UnityEngine;
[RequireComponent(typeof(BoxCollider2D))]
public class Slider : MonoBehaviour {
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
	
	/// <summary>
	/// Bottom comes from topPos and Top from bottomPos plus the collider length along the slide
	/// axis, so Top is the far limit; if it does not exceed Bottom there is no room to scroll and
	/// the slider disables itself.
	/// </summary>
	public void Init(float topPos, float bottomPos, Vector2 colliderSize, Vector2 colliderCenter){
		Bottom = topPos;
		Top = bottomPos + ((sliderType == SliderType.Vertical)?colliderSize.y:colliderSize.x);
		if (Top <= Bottom){
			enabled = false;
		}
		BoxCollider2D box = GetComponent<BoxCollider2D>();
		box.offset = colliderCenter;
		box.size = colliderSize;
		// The start position is written to the slide axis: local y when vertical, local x when horizontal.
		if (sliderType == SliderType.Vertical)
			transform.localPosition = new Vector3(transform.localPosition.x, Bottom, transform.localPosition.z);
		else
			transform.localPosition = new Vector3(Bottom, transform.localPosition.y, transform.localPosition.z);
	}
	Vector3 startTouchPosition;
	Vector3 startMsgPosition;
	float tempDiff;

	float slidingForce = 0;
	float diffY = 0;

	bool released = true;
	private bool touch = false;
	
	private int dragStopCount = 0;

	
	// Update is called once per frame
	void Update () {
		float posYonly = (sliderType == SliderType.Vertical)?transform.localPosition.y:transform.localPosition.x;

		//update position
		if (slidingForce!=0){
			//slow down the sliding force when out of the top or bottom bounds
			if ((slidingForce > 0 && posYonly + slidingForce > Top)
			    || (slidingForce < 0 && posYonly + slidingForce < Bottom))
			    slidingForce*=0.1f;

			translate(slidingForce);

			// Friction is reduced by the frame time, so at 60 fps with Friction 0.85 each frame
			// keeps about 83% of the force, and the decay is faster at lower frame rates.
			slidingForce *= Friction - Time.deltaTime;
			//brake
			if (Mathf.Abs(slidingForce) < 0.1f) slidingForce=0;
		}else {
			// Spring-back only happens once momentum has stopped and no finger is down, stepping
			// MovingForce per frame until the position is within 10 units of the limit.
			if ( !touch){
				//if the objects out of top or bottom bounds, move it smoothly 
				if (posYonly > Top + 10) translate(-MovingForce);						
				else if (posYonly < Bottom - 10) translate(MovingForce);			
			}
		}
	}
	


	public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray){
		return ProcessInputInt(pressed, hold, released, ray) == 1;
	}
	/// <summary>
	/// Returns 1 only for a hold that moved the slider, so the caller can tell a drag was consumed;
	/// press, release and misses return 0.
	/// </summary>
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
				diffY = 0;
				IsValidClick = true;
			}else if (hold){
				float posYonly = (sliderType == SliderType.Vertical)?transform.localPosition.y:transform.localPosition.x;
				// The delta is measured from the previous hold sample rather than the press point,
				// because startTouchPosition is reset after each move.
				tempDiff = (sliderType == SliderType.Vertical)?ray.origin.y - startTouchPosition.y:ray.origin.x - startTouchPosition.x;
				//if the objects out of top or bottom bounds, reduce msg speed
				if ((tempDiff > 0 && posYonly + tempDiff > Top) || (tempDiff < 0 && posYonly + tempDiff < Bottom))
					tempDiff *= 0.1f;
			
				translate(tempDiff);
				// The last per-frame delta is kept so the release can turn it into momentum.
				diffY = tempDiff;
				startTouchPosition = ray.origin;
				return 1;
			}else if (released){
				//reset drag stop counter
				dragStopCount = 0;
				//calculate sliding force when finger up
				slidingForce = diffY * Time.deltaTime * 60;
				
				// A press that moved more than sqrt(200 * APP_SCALE) units in total is treated as
				// a drag, not a click.
				if ((startMsgPosition - transform.localPosition).sqrMagnitude > (200f * Main.APP_SCALE)){
					IsValidClick = false;
				}
			}
		}
		// touch is cleared on any release, even outside the collider, so spring-back can resume.
		if (released) touch = false;
		return 0;
	}
	
	void translate(float diff){
		if (sliderType == SliderType.Vertical) 	transform.Translate(0, diff, 0);
		else if (sliderType == SliderType.Horizontal) transform.Translate(diff, 0, 0);
	}
}
