/*
 * Moves a ghost object along a randomized cubic Bezier curve from one cube to another, then
 * notifies listeners and destroys itself. Play stores both cubes, adds the callback, builds the
 * curve between their offset positions and starts Move with a random duration. Move clears the
 * start cube's "possessed" animator flag and hides the ghost for spawnDelay. It then eases the
 * ghost along the curve while it faces the travel direction, sets the end cube's flag, invokes the
 * event with both cubes and destroys this GameObject. SetupCurve has to run before Move, since
 * Move only samples the curve.
 */
using UnityEngine;
using UnityEngine.Events;


public class GhostEffect : MonoBehaviour
{
    /// <summary>
    /// Created in Play if it is still null, and each Play call adds one more listener.
    /// </summary>
    public OnGhostReachedTargetEvent OnReachTargetCallback;

    private Transform _startCube;
    private Transform _endCube;

    [SerializeField]
    private Vector3 EffectOffset;
    [SerializeField]
    private BezierSpline curve;
    [SerializeField]
    private Transform ghostObj;
    [SerializeField]
    private float randomRadius;
    [SerializeField]
    private Vector2 moveDuration;
    [SerializeField]
    private float spawnDelay;

    public void Play(Transform startCube, Transform endCube, UnityAction<Transform, Transform> callback = null)
    {
        if (OnReachTargetCallback == null)
            OnReachTargetCallback = new OnGhostReachedTargetEvent();

        _startCube = startCube;
        _endCube = endCube;

        OnReachTargetCallback.AddListener(callback);

        SetupCurve(_startCube.position + EffectOffset, _endCube.position + EffectOffset);

        // The duration is drawn between moveDuration.x and moveDuration.y seconds, so (1, 2) gives
        // a trip of one to two seconds.
        StartCoroutine(Move(Random.Range(moveDuration.x, moveDuration.y)));
    }

    private void SetupCurve(Vector3 start, Vector3 end)
    {
        // Both control points are drawn inside the box that spans the two endpoints, widened by
        // randomRadius, and each keeps the z of its nearer endpoint.
        Vector2[] possibleRange = GetPossibleMinMaxPos(start, end, randomRadius);
        Vector3 control1 = new Vector3(Random.Range(possibleRange[0].x, possibleRange[0].y), Random.Range(possibleRange[1].x, possibleRange[1].y), start.z);

        Vector3 control2 = new Vector3(Random.Range(possibleRange[0].x, possibleRange[0].y), Random.Range(possibleRange[1].x, possibleRange[1].y), end.z);

        // Point order is 0 start, 1 near-start control, 2 near-end control, 3 end; the 50-sample
        // lookup table is built only after all four points are set, so it matches the final shape.
        curve.SetControlPoint(0, start);

        curve.SetControlPoint(1, control1);

        curve.SetControlPoint(3, end);

        curve.SetControlPoint(2, control2);

        curve.GenerateLUT(50);
    }

    private System.Collections.IEnumerator Move(float duration)
    {
        SetPossessState(_startCube, false);
        
        ghostObj.gameObject.SetActive(false);
        yield return new WaitForSeconds(spawnDelay);
        ghostObj.gameObject.SetActive(true);

        float t = 0f;
        float p = 0f;
        while (t < 1f)
        {
            // t grows linearly while p is eased, so the ghost starts fast and slows toward the end
            // cube.
            p = MathUtils.EaseOutSine(0, 1, t);

            ghostObj.position = curve.GetPointFromPercentage(p, true);
            ghostObj.localEulerAngles = new Vector3(0f, 0f, GetZRotFromDirection((Vector2)curve.GetDirection(curve.GetProgressFromLengthPercentage(p))));  

            // Dividing by duration makes the loop last about that many seconds, for example about
            // 120 frames for 2 s at 60 fps.
            t += Time.deltaTime / duration;

            yield return null;
        }

        // The loop exits once t reaches 1 without drawing that frame, so the ghost is placed
        // exactly on the curve's end here.
        t = 1f;
        p = 1f;
        ghostObj.position = curve.GetPointFromPercentage(p, true);
        ghostObj.localEulerAngles = new Vector3(0f, 0f, GetZRotFromDirection((Vector2)curve.GetDirection(curve.GetProgressFromLengthPercentage(p))));  

        SetPossessState(_endCube, true);
        
        OnReachTargetCallback.Invoke(_startCube, _endCube);

        // Destroys the whole effect object after the callback has run.
        Destroy(gameObject); 
    }

    private void SetPossessState(Transform cube, bool state)
    {
        // Expects the cube to have a child named "Anim" that carries an Animator.
        Animator cube_anim = cube.Find("Anim").GetComponent<Animator>();
        cube_anim.SetBool("possessed", state);
    }

    public float GetZRotFromDirection(Vector2 direction)
    {
        float tan2ang = Mathf.Atan2(direction.y, direction.x);
        // Converts radians to degrees, so direction (0, 1) gives 90 and (-1, 0) gives 180.
        float ang = (tan2ang / Mathf.PI) * 180.0f;
        return ang;
    }

    /// Function to get range for X and Y in a vector format.
    private Vector2[] GetPossibleMinMaxPos(Vector3 start, Vector3 end, float radius)
    {
        // Returns the x range and then the y range, each as (min, max), for example start x 2, end
        // x -1 and radius 0.5 give (-1.5, 2.5).
        Vector2 minMaxX;

        if (start.x < end.x)
            minMaxX = new Vector2(start.x - radius, end.x + radius);
        else
            minMaxX = new Vector2(end.x - radius, start.x + radius);

        Vector2 minMaxY;
        if (start.y < end.y)
            minMaxY = new Vector2(start.y - radius, end.y + radius);
        else
            minMaxY = new Vector2(end.y - radius, start.y + radius);

        Vector2[] minMaxPos = { minMaxX, minMaxY };
        return minMaxPos;
    }
}
