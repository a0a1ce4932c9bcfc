/*
 * Piecewise cubic Bezier spline kept as one flat point array: points 0, 3, 6 and so on are anchors
 * shared by neighbouring curves, and the two points between each pair are handles, so curve k uses
 * points 3k to 3k+3. modes holds one entry per anchor. SetControlPoint moves an anchor's handles
 * along with it, and EnforceMode then keeps the handle pair aligned or mirrored. With loop set,
 * the first and last anchors are kept equal. GenerateLUT builds arc-length tables for
 * constant-speed sampling; AddCurve and RemoveCurve clear them, so they must be rebuilt before the
 * length-based queries.
 */
using UnityEngine;

public class BezierSpline : MonoBehaviour {
	public enum BezierControlPointMode{
		Free,
		Aligned,
		Mirrored
	}
	
	/// <summary>
	/// One color per enum value, in enum order.
	/// </summary>
	public static Color[] modeColors = {
		Color.white,
		Color.yellow,
		Color.cyan
	};

	[SerializeField]
	private bool loop;
	
	[SerializeField]
	private bool showConstPoints;
	
	[SerializeField]
	private BezierControlPointMode[] modes;
	
	[SerializeField]
	private Vector3[] points;
	
	/// <summary>
	/// Running length at each of subdivision+1 uniform t samples; the last entry is the total
	/// length.
	/// </summary>
	[SerializeField]
	private float[] arcLengthTable;
	
	/// <summary>
	/// Running length at each control point; only anchor slots are filled, and handle slots stay 0.
	/// </summary>
	[SerializeField]
	private float[] indexLengthTable;
	
	[SerializeField]
	private int currentSubdiv;

	public int CurrentSubdiv
	{
		get{
			return currentSubdiv;
		}
	}

	public bool Loop{
		get {
			return loop;
		}
		set {
			loop = value;
			if (value == true) {
				// The last anchor takes the first anchor's mode, and a zero-distance
				// SetControlPoint then runs the loop branch that copies the first point onto the
				// last.
				modes[modes.Length - 1] = modes[0];
				SetControlPoint(0, points[0]);
			}
		}
	}
	
	public int ControlPointCount{
		get {
			return points.Length;
		}
	}
	
	public int CurveCount{
		get{
			// For example, 7 points give 2 curves and 4 points give 1.
			return (points.Length - 1) / 3;
		}
	}
	public Vector3 GetControlPoint (int index) {
		return points[index];
	}

	//Obtain percentage of the progress 
	public float GetProgress( int index )
	{
		// Index divided by the last index: index 3 of 7 points gives 0.5.
		return ( (float)index / (float)(ControlPointCount - 1) );
	}


	public void SetControlPoint (int index, Vector3 point) {
		// Moving an anchor shifts its handles by the same delta; in loop mode anchor 0 and the
		// last anchor are the same point, so the handles at both ends move.
		if (index % 3 == 0) {
			Vector3 delta = point - points[index];
			if (loop) {
				if (index == 0) {
					points[1] += delta;
					points[points.Length - 2] += delta;
					points[points.Length - 1] = point;
				}
				else if (index == points.Length - 1) {
					points[0] = point;
					points[1] += delta;
					points[index - 1] += delta;
				}
				else {
					points[index - 1] += delta;
					points[index + 1] += delta;
				}
			}
			else{
				if (index > 0) {
					points[index - 1] += delta;
				}
				if (index + 1 < points.Length) {
					points[index + 1] += delta;
				}
			}

		}
		points[index] = point;
		EnforceMode(index);
	}

	public void Reset () {
		points = new Vector3[] {
			new Vector3(0f, 0f, 0f),
			new Vector3(100f, 0f, 0f),
			new Vector3(200f, 0f, 0f),
			new Vector3(300f, 0f, 0f)
		};
		modes = new BezierControlPointMode[] {
			BezierControlPointMode.Aligned,
			BezierControlPointMode.Aligned
		};
	}

	public Vector3 GetPoint (float t, bool ignoreTransform = false) {
		
		int i;
		
		// Without this, t = 1 would select curve CurveCount, one past the last curve.
		if (t >= 1f) 
		{
			t = 1f;
			i = points.Length - 4;
		}
		else {
			
			// With 2 curves and t = 0.75: 1.5 gives curve 1, local t 0.5, start point 3.
			t = Mathf.Clamp01(t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		// The LUT builders use local space, so their lengths ignore the transform's scale.
		if(ignoreTransform)
			return Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t);

		return transform.TransformPoint(Bezier.GetPoint( points[i], points[i + 1], points[i + 2], points[i + 3], t ) );
	}
	
	public Vector3 GetPointFromPercentage( float percentage, bool ignoreTransform = false)
	{
		return GetPoint(GetProgressFromLengthPercentage(percentage), ignoreTransform);
	}
	
	public Vector3 GetVelocity (float t) {
		
		int i;
		
		if (t >= 1f) {
			t = 1f;
			i = points.Length - 4;
		}
		else {
			
			t = Mathf.Clamp01(t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		
		return
			transform.TransformPoint(Bezier.GetFirstDerivative( points[i], points[i + 1], points[i + 2], points[i + 3], t ) ) - transform.position;
	}

	public Vector3 GetDirection (float t) {
		
		return GetVelocity(t).normalized;
	}

	public void AddCurve( ) {
		
		// Appends three points 50, 100 and 150 units along x from the old end; EnforceMode on the
		// old end anchor then adjusts the new first handle.
		Vector3 point = points[points.Length - 1];

		System.Array.Resize(ref points, points.Length + 3);
		point.x += 50;
		points[points.Length - 3] = point;
		
		point.x += 50;
		points[points.Length - 2] = point;
		
		point.x += 50;
		points[points.Length - 1] = point;
		
		
		System.Array.Resize(ref modes, modes.Length + 1);
		modes[modes.Length - 1] = modes[modes.Length - 2];
		EnforceMode(points.Length - 4);
		
		
		if (loop) {
			
			points[points.Length - 1] = points[0];
			modes[modes.Length - 1] = modes[0];
			
			EnforceMode(0);
		}
		
		ClearLUT();
	}
	public void RemoveCurve( ) {

		// With 7 points the check gives 3 and refuses, so removal needs at least 10 points and
		// leaves at least two curves.
		if(points.Length - 4 < 4)
		{
			Debug.LogWarning("Last bezier section , cannot remove");
			return;
		}
		
		Vector3 point = points[points.Length - 4];
		
		
		System.Array.Resize(ref points, points.Length - 3);
		
		System.Array.Resize(ref modes, modes.Length - 1);
		
		if (loop) {
			
			points[points.Length - 1] = points[0];
			modes[modes.Length - 1] = modes[0];
			
			EnforceMode(0);
		}
		ClearLUT();
	}

	public BezierControlPointMode GetControlPointMode (int index) {
		// Handles 2 and 4 and anchor 3 all map to mode 1.
		return modes[(index + 1) / 3];
	}
	
	public void SetControlPointMode (int index, BezierControlPointMode mode) {
		
		int modeIndex = (index + 1) / 3;
		modes[modeIndex] = mode;
		if (loop) {
			if (modeIndex == 0) {
				modes[modes.Length - 1] = mode;
			}
			else if (modeIndex == modes.Length - 1) {
				modes[0] = mode;
			}
		}
		EnforceMode(index);
	}
	
	private void EnforceMode (int index) {
		
		int modeIndex = (index + 1) / 3;
		BezierControlPointMode mode = modes[modeIndex];
		
		// Free needs nothing, and the open ends of a non-looping spline have only one handle.
		if (mode == BezierControlPointMode.Free || !loop && (modeIndex == 0 || modeIndex == modes.Length - 1)) {
			return;
		}
		
		int middleIndex = modeIndex * 3;
		int fixedIndex, enforcedIndex;
		
		// The handle on the side that was edited stays fixed and the other one is adjusted;
		// indices wrap to Length-2 or 1 for looping ends.
		if (index <= middleIndex) {
			
			fixedIndex = middleIndex - 1;
			
			if (fixedIndex < 0){
				fixedIndex = points.Length - 2;
			}
			enforcedIndex = middleIndex + 1;
			
			if (enforcedIndex >= points.Length){
				enforcedIndex = 1;
			}
		}
		else {
			
			fixedIndex = middleIndex + 1;
			
			if (fixedIndex >= points.Length){
				fixedIndex = 1;
			}
			
			enforcedIndex = middleIndex - 1;
			
			if (enforcedIndex < 0){
				enforcedIndex = points.Length - 2;
			}
		}
		
		Vector3 middle = points[middleIndex];
		// With the middle at 0, the fixed handle at -2 and the enforced handle 5 away, Aligned
		// gives +5 and Mirrored gives +2.
		Vector3 enforcedTangent = middle - points[fixedIndex];
		
		if (mode == BezierControlPointMode.Aligned) {
			
			enforcedTangent =
				enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
		}
		
		points[enforcedIndex] = middle + enforcedTangent;
	}

	public void GenerateLUT(int subdivision)
	{
		// The arc table must be built first, because the index table reads it.
		GenerateArcLengthTable(subdivision);
		GenerateIndexLengthTable(subdivision);
	}
	public void ClearLUT()
	{
		// Subdivision 0 sets both tables to null.
		GenerateLUT(0);		//Clear
	}
	void GenerateArcLengthTable(int subdivision)
	{
		currentSubdiv = subdivision;
		
		if(subdivision <= 0)
		{
			arcLengthTable = null;
			return;
		}
		
		// Subdivision 4 samples t at 0, 0.25, 0.5, 0.75 and 1; the first distance is 0, so entry 0
		// is 0.
		float[] segmentLengthTable = new float[subdivision + 1];
		
		float i = 0;
		float segmentLength = 0;
		float totalRunningLength = 0;
		
		float step = 1.0f / (float)subdivision;
		
		//First section
		Vector3 v1 = GetPoint(0,true);
		Vector3 v2 = Vector3.zero;
		
		for(int Index = 0; Index <= subdivision; Index++)
		{
			v2 = GetPoint(i,true);
			
			segmentLength = Vector3.Distance(v2,v1);
			totalRunningLength += segmentLength;
			
			segmentLengthTable[Index] = totalRunningLength;
			
			v1 = v2;
			
			i += step;
		}
		
		arcLengthTable = segmentLengthTable;
	}
	
	void GenerateIndexLengthTable(int subdivision)
	{	
		currentSubdiv = subdivision;
		
		if(subdivision <= 0)
		{
			indexLengthTable = null;
			return;
		}
				
		float[] segmentLengthTable = new float[ControlPointCount];

		float i = 0;
		float step = 1.0f / (float)subdivision;

		float p1 = GetProgress(1);
		// Anchors sit at multiples of 1/CurveCount in t; each anchor's length is interpolated
		// between the two samples around it.
		float controlPointStep = 3 * p1;
		
		float controlPointProgress = controlPointStep;
		segmentLengthTable[0] = 0;
		segmentLengthTable[segmentLengthTable.Length - 1] = arcLengthTable[arcLengthTable.Length - 1];

		int pointIndex = 3;	//3rd member
		
		for(int Index = 0; Index <= subdivision; Index++)
		{
			while(pointIndex < segmentLengthTable.Length && !((i - step) >= controlPointProgress) && i >= controlPointProgress)
			{
				//Do linear interpolation
				float weighedMid = (controlPointProgress - (i-step))/step;
				segmentLengthTable[pointIndex] = Mathf.Lerp(arcLengthTable[Index - 1] , arcLengthTable[Index], weighedMid);

				pointIndex += 3;
				controlPointProgress = Mathf.Clamp01(controlPointProgress + controlPointStep);
			}
			i = Mathf.Clamp01(i + step);
		}
		
		indexLengthTable = segmentLengthTable;		
	}
	
	public float GetLengthPercentageFromIndex( int index)
	{
		if(indexLengthTable == null)
		{
			Debug.LogWarning("LUT required , please call GenerateLUT()");
			return 0f;
		}
		
		// An anchor at length 40 of 100 gives 0.4.
		return indexLengthTable[index] / indexLengthTable[indexLengthTable.Length - 1];
	}

	
	/// <summary>
	/// Binary search for the samples around the target length, then linear interpolation: table
	/// 0,10,30,60 with 0.25 gives target 15, which lies between entries 1 and 2, so t = (1 +
	/// 5/20)/3, about 0.417.
	/// </summary>
	public float GetProgressFromLengthPercentage(float percentage)
	{
		
		if(arcLengthTable == null)
		{
			Debug.LogWarning("LUT required , please call GenerateLUT()");
			return 0f;
		}
		
		float totalLength = arcLengthTable[arcLengthTable.Length - 1];
		
		float currentPercentageLength = percentage * totalLength;
		
		
		int inf = 0;
		int sup = arcLengthTable.Length - 1;
		
		int mid = 0;
		float ret = 0;
		
		while((sup - inf) > 1)
		{
			mid = (inf + sup) / 2;
			
			if(arcLengthTable[mid] < currentPercentageLength)
			{
				inf = mid;
				continue;
			}
			if(arcLengthTable[mid] > currentPercentageLength)
			{
				sup = mid;
				continue;
			}
			if(arcLengthTable[mid] == currentPercentageLength)
			{
				ret = mid;
				return ret / (arcLengthTable.Length - 1);
			}
			
		}
		
		
		float s1 = arcLengthTable[inf];
		float s2 = arcLengthTable[sup];
		
		ret = inf + ((currentPercentageLength - s1)/(s2 - s1));
		
		return ret / (arcLengthTable.Length - 1);	
	}
	
	public float GetTotalLength()
	{
		if(arcLengthTable == null)
		{
			Debug.LogWarning("LUT required , please call GenerateLUT()");
			return 0f;
		}
		
		// Measured in local space, so scaling the transform does not change it.
		return arcLengthTable[arcLengthTable.Length - 1];
	}
}
