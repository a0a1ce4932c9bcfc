/*
 * One XML-loaded rule for panning the camera at a given level toward a target level node and
 * chapter node after a wait.
 */
using UnityEngine;

public class PanCameraSequenceData 
{
	public int LevelIdToPanCamera;
	public float WaitTime;
	public int TargetLevelNode;
	public int TargetChapterNode;
}
