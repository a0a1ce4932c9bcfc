/*
 * Moves a possessed state between cubes at random. Start flags one cube's Anim Animator as
 * possessed, and each Space press spawns a GhostEffect that plays from the current cube to another
 * random cube, moving currentCubeIndex to that cube at once.
 */
using UnityEngine;
using UnityEngine.Events;

public class GhostManager : MonoBehaviour {
  [SerializeField]
  private Transform[] cubes;

  [SerializeField]
  private Transform GhostFxPrefab;

  private int currentCubeIndex = -1;
  private int nextCubeIndex = -1;

  // Use this for initialization
  void Start () {
    currentCubeIndex = GetNextCubeIndex();
    Transform currentCube = cubes[currentCubeIndex];
    currentCube.Find("Anim").GetComponent<Animator>().SetBool("possessed", true);
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Space))
    {
      Transform instance = Instantiate(GhostFxPrefab);
      var ob = instance.GetComponent<GhostEffect>();

      nextCubeIndex = GetNextCubeIndex();

      ob.Play(cubes[currentCubeIndex], cubes[nextCubeIndex], OnReachTarget);
      Transform nowPlaying = cubes[currentCubeIndex];
      currentCubeIndex = nextCubeIndex;
    }
	}

  void OnReachTarget(Transform startCube, Transform endCube)
  {
    Transform currentCube = cubes[nextCubeIndex];

    currentCubeIndex = nextCubeIndex;
  }

  private int GetNextCubeIndex()
  {
    int index;

    // Redraws until the index differs from currentCubeIndex, which is -1 before the first pick, so
    // after that the loop ends only when there are at least two cubes.
    do {
      index = Random.Range(0, cubes.Length);
    }
    while (index == currentCubeIndex);
    return index;
  }
}
