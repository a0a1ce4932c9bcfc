using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public abstract class BaseTile
{
	protected Vector2 boardPosition;			//	보드 상에서의 위치 (x, y)
	protected BaseCube[] Cubes;				//	벤치 또는 드랍될 블록 정보

	public float ParentGlobalPositionX { get; set; }
	public float ParentGlobalPositionY { get; set; }
	public float ParentScale { get; set;}
	
	public Vector3 PositionInScene { get; set; }			//	Scene 상에서의 위치
	public Vector3 GlobalPositionInScene { get; set; }
	public Transform TileSceneObject { get; set; }
	#region	Init

	//	정적인 배경 타일(ex 분수대)의 예외처리를 위해 abstract로 잡음
	protected abstract Vector3 CalculateScenePosition();
	
	/// <summary>
	/// 보드 위치 설정,
	/// 보드 위치를 Scene에 대한 절대적인 좌표로 변환 후 설정. Scene 은 Canvas 기준으로 움직임
	/// 월드 좌표계는 유니티 엔진에서 자동 계산해줌
	/// </summary>
	public Vector2 PositionInBoard
	{
		get	{ return boardPosition; }
		set	
		{
			// Only PositionInScene is recomputed. GlobalPositionInScene stays stale until
			// SetupGlobalPositionBaseFromParent runs.
			boardPosition = value;
			PositionInScene = CalculateScenePosition();
		}			
	}
	
    public void SetupGlobalPositionBaseFromParent()
	{
		// Scale first, then offset. For example, (100, -50) at scale 0.5 with parent (10, 20)
		// gives (60, -5, 0). Any z is dropped.
		GlobalPositionInScene = new Vector3(PositionInScene.x * ParentScale + ParentGlobalPositionX, PositionInScene.y * ParentScale + ParentGlobalPositionY, 0f);	
	} 
	#endregion
	
	#region Game Logic
	#endregion
    
	#region Working Methods
	public bool HasCubeData ()
	{
		return Cubes != null;
	}
	public IEnumerable CubesData()
	{
		// Throws when enumerated if Cubes is null, so check HasCubeData first.
		foreach( BaseCube cube in Cubes )
		{
			yield return cube;
		}
	}

	#endregion
}
