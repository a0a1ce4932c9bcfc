using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// util class to control cube drop
/// this util made for controlling cube drop in certain percentage
/// and for certain animal cube type, there's target number need to be fulfilled
/// when level is designed
/// </summary>
public class DropControlUtil 
{
    /// <summary>
    /// max cube of animal type allowed by design
    /// if the cube is more than 3, it will push all the gameplay
    /// </summary>
    private const int MAXCUBE_FOREACHTYPE = 3;

    /// <summary>
    /// static flag to check all cube type of animal
    /// </summary>
    private static List<CubeType> controlType;

    /// <summary>
    /// a list of cube type that can drop randomly
    /// when there's no animal cube to be dropped gar current moves
    /// </summary>
    private static List<CubeType> possibleDropCubeType;

    /// <summary>
    /// integer percentage of possible cube drop
    /// </summary>
    private static int dropCubePercentage;

    /// <summary>
    /// tracker to check current number of collected animal cube
    /// </summary>
    private static Dictionary<CubeType, int> currentTotalDestroyCube;

    /// <summary>
    /// reference to control target set in level by designer
    /// </summary>
    private static Dictionary<CubeType, int> controlCubeTargetDic;

    /// <summary>
    /// tracker to store the number of control cube exists in board
    /// </summary>
    private static Dictionary<CubeType, int> controlCubeTotalExistInBoard;

    /// <summary>
    /// tracker of how much of control cube of each type already spawned
    /// </summary>
    private static Dictionary<CubeType, int> controlCubeTotalSpawn;

    /// <summary>
    /// integer to track total cube in board
    /// because of its percentage it is needed
    /// </summary>
    private static int totalCubeInBoard;

    /// <summary>
    /// list of x position where control cube exist in the board
    /// </summary>
    private static List<int> xPositionThatControlCubeExist;

    /// <summary>
    /// list of column that should spawn a certain control cube
    /// </summary>
    private static List<int> shouldSpawnControlCubePosition;

    /// <summary>
    /// bool flag to check wether this util is already init
    /// </summary>
    private static bool isAlreadyInit = false;

	/// <summary>
    /// init drop control util
    /// </summary>
    /// <param name="targetCubeType">
    /// the target cube defined for each animal type in this level
    /// </param>
    /// <param name="dropPercentage">
    /// the percentage of control cube to drop in every new move
    /// </param>
    /// <param name="maxCubeInBoard">
    /// maximum cube that exist in the board in running time
    /// </param>
    /// <param name="controlCubeTarget">
    /// total control cube target in this level
    /// the index here needs to be the same with the cube type in above list
    /// </param>
    /// <param name="dropCubeTypes">
    /// only animal cube types can drop in the normal way
    /// </param>
    public static void Init(List<CubeType> targetCubeType, int dropPercentage,
                          int maxCubeInBoard, List<int> controlCubeTarget, List<int> dropCubeTypes)
    {
        controlType = new List<CubeType>();

        controlType = targetCubeType;
        // With the || operator a null list reaches Count and throws, and a non-null empty list
        // still marks the util as initialised.
        if (controlType != null ||
            controlType.Count > 0)
        {
            isAlreadyInit = true;
        }

        dropCubePercentage = dropPercentage;
        totalCubeInBoard = maxCubeInBoard;
        controlCubeTargetDic = new Dictionary<CubeType, int>();
        currentTotalDestroyCube = new Dictionary<CubeType, int>();
        controlCubeTotalExistInBoard = new Dictionary<CubeType, int>();
        controlCubeTotalSpawn = new Dictionary<CubeType, int>();
        xPositionThatControlCubeExist = new List<int>();
		shouldSpawnControlCubePosition = new List<int>();
        // Control types are removed from the random drop pool so that a replacement cube can never
        // be another control cube; if every drop type is a control type the pool is empty and
        // Random.Range(0, 0) returns 0, which throws on indexing.
        possibleDropCubeType = convertIntToCubeType(dropCubeTypes, targetCubeType);
        for (int i = 0; i < targetCubeType.Count; i++ )
        {
            // controlCubeTarget is read by the same index as targetCubeType, so it must be at
            // least as long or this throws; a repeated cube type throws on Add.
            controlCubeTargetDic.Add(targetCubeType[i], controlCubeTarget[i]);
            currentTotalDestroyCube.Add(targetCubeType[i], 0);
            controlCubeTotalExistInBoard.Add(targetCubeType[i], 0);
            controlCubeTotalSpawn.Add(targetCubeType[i], 0); 
        }
    }

    /// <summary>
    /// check wether certain cube type is control type
    /// </summary>
    /// <returns><c>true</c>, if cube type is one of the control, <c>false</c> otherwise.</returns>
    /// <param name="type">Type.</param>
    public static bool IsControlCube(CubeType type)
    {
        if (!isAlreadyInit)
        {
            return false;
        }

        if (controlType.Contains(type))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// add control cube every time a cube destroyed
    /// </summary>
    /// <param name="type">cube type destroyed</param>
    public static void AddDestroyCube(CubeType type)
    {
        if (!isAlreadyInit)
        {
            return;
        }

        if (!IsControlCube(type))
        {
            // Each ordinary cube destroyed raises the counter of every control type at once, while
            // destroying a control cube raises none of them.
            foreach (CubeType controlCubeType in controlType)
            {
                currentTotalDestroyCube[controlCubeType] = 
                    currentTotalDestroyCube[controlCubeType] + 1;
            }
        }
    }

    /// <summary>
    /// keep track control cube created, make it a limit for now
    /// may be enhanced using the target to check wether need to spawn more control cubes
    /// </summary>
    /// <param name="type">the type of cube created, control type or not</param>
    public static void AddSpawnControlCube(CubeType type, int posX)
    {
        if (!isAlreadyInit)
        {
            return;
        }

        if (IsControlCube(type))
        {
            controlCubeTotalSpawn[type] = controlCubeTotalSpawn[type] + 1;
            controlCubeTotalExistInBoard[type] = 
                controlCubeTotalExistInBoard[type] + 1;
            AddPositionXThatControlCubeExist(posX);

            //also call reset control cube count
            ResetDestroyCubeCount(type);
        }
    }

    /// <summary>
    /// track total numbe rof cube exist following the control type
    /// </summary>
    public static void DestroyControlCube(CubeType type)
    {
        // This decrement has no init guard, so it relies on Init having built the dictionaries
        // before any control cube is destroyed.
        if (IsControlCube(type))
        {
            controlCubeTotalExistInBoard[type] =
                controlCubeTotalExistInBoard[type] - 1;
        }
    }
    public static void ResetDestroyCubeCount(CubeType controlCubeType)
    {
        if (!isAlreadyInit)
        {
            return;
        }

        if (currentTotalDestroyCube.ContainsKey(controlCubeType))
        {
            currentTotalDestroyCube[controlCubeType] = 0;
        }
    }
    public static void AddPositionXThatControlCubeExist(int xPosition)
    {
        if (!xPositionThatControlCubeExist.Contains(xPosition))
        {
            xPositionThatControlCubeExist.Add(xPosition);
        }
    }

    /// <summary>
    /// reset the list to be used for each user item input
    /// </summary>
    public static void ResetPositionListOfControlCube()
    {
        if (xPositionThatControlCubeExist != null)
        {
            xPositionThatControlCubeExist.Clear();
        }
    }

    public static List<CubeType> GetCubeList(List<CubeType> currentCubeFromPool, int posX)
	{
		List<CubeType> result = new List<CubeType>();
        int tempControlCubeIntType = -1; //replace control cube at the top, with this control type
		bool hasSwitched = false; // tracker wether has replace top cube with control type or not

		for (int i = 0; i < currentCubeFromPool.Count; i++) 
		{
            //for top position, if it is control cube, replace with another one
            //and use the true control cube in the middle order
			if (i == 0 && 
				IsControlCube(currentCubeFromPool[i])) 
			{
				if (isControlCubeCanDrop(currentCubeFromPool[i], posX)) 
				{
					tempControlCubeIntType = (int)currentCubeFromPool[i];
					addShouldSpawnControlCubeAtPosition(posX);
					hasSwitched = true;
				}
				currentCubeFromPool[i] = getRandomCubeDropType();
			}

            //for most middle order, replace with control cube only if
            //the control cube has already fulfilled the target
			if (i != 0 && i != (currentCubeFromPool.Count - 1)) 
			{
				if (IsControlCube(currentCubeFromPool[i]) && 
				    isControlCubeCanDrop(currentCubeFromPool[i], posX))
                {
					addControlCubePosition(posX);
					// Spawning a control cube resets the destroy counter of its type to zero, so
					// the next one of that type needs a full threshold of ordinary destroys again.
					AddSpawnControlCube(currentCubeFromPool[i], posX);
				} 
				else if (IsControlCube(currentCubeFromPool[i])) 
				{
					currentCubeFromPool[i] = getRandomCubeDropType();
				}
			}

            //for the last cube in the queue
			if (i == (currentCubeFromPool.Count - 1))
			{
				if (hasSwitched) 
				{
					// The permission is tested again here because middle slots may have spawned a
					// control cube in this column since the top slot was checked, and that adds
					// the column to the blocked list.
					if (isControlCubeCanDrop((CubeType)tempControlCubeIntType, posX)) 
					{
						// The carried type is written into the last slot only when this check
						// passes; if it fails, the pool's original last cube stays, even when it
						// is itself a control type.
						currentCubeFromPool[i] = (CubeType)tempControlCubeIntType;
						addControlCubePosition(posX);
						AddSpawnControlCube(currentCubeFromPool[i], posX);
					}
				} 
				else 
				{
					if (IsControlCube(currentCubeFromPool[i]) && 
					    isControlCubeCanDrop(currentCubeFromPool[i], posX)) 
					{
						addControlCubePosition(posX);
						AddSpawnControlCube(currentCubeFromPool[i], posX);
					} 
					else if (IsControlCube(currentCubeFromPool[i])) 
					{
						currentCubeFromPool[i] = getRandomCubeDropType();
					}
				}
			}

			result.Add(currentCubeFromPool[i]);
		}
		return result;
	}

    /// <summary>
    /// call this method only when user make new input, to take back the new data
    /// should be the same as reset board data
    /// </summary>
    public static void ResetDataForEachMove()
    {
        // Only the should-spawn list is cleared here; the blocked-column list has its own reset
        // and both need calling before a new input.
        if (shouldSpawnControlCubePosition != null)
        {
            shouldSpawnControlCubePosition.Clear();
        }
    }

    /// <summary>
    /// once a cube needs to be spawned, make use of this method to check
    /// whether a certain control cube can drop
    /// this method work by keep track the current count of each cube type collected,
    /// the count being reset every drop,
    /// means, this spawning method will spawn continuosly until player lay down any cube
    /// the chances of dropping the cube will increased every time spawned cube dropping
    /// but not played yet.
    /// but because there's a x position that force control cube not to exist in some portions,
    /// the continuosity of drop will be able to progress, because not all the control cube
    /// drop will be chosen.
    /// </summary>
    /// <returns><c>true</c>, if control cube can drop was ised, <c>false</c> otherwise.</returns>
    /// <param name="controlCubeType">Control cube type.</param>
    private static bool isControlCubeCanDrop(CubeType controlCubeType, int posX) 
    {
        // total cube that need to be collected, based on the drop percentage
        int tresholdPercentage = (totalCubeInBoard * dropCubePercentage) / 100;

        if (!currentTotalDestroyCube.ContainsKey(controlCubeType))
        {
            return false;
        }

        int currentDestroyCubeCount = 
            currentTotalDestroyCube[controlCubeType];

        int currentControlExistInBoard =
            controlCubeTotalExistInBoard[controlCubeType];
        // Checks run in a fixed order and any one of them refuses the drop: the per-type cap of
        // cubes on the board, then the level target for spawns, then whether this column already
        // holds a control cube, and only then the destroy count.
        if (currentControlExistInBoard >= MAXCUBE_FOREACHTYPE)
        {
            return false;
        }

        int currentControlTotalSpawn =
            controlCubeTotalSpawn[controlCubeType];
        int controlCubeTarget =
            controlCubeTargetDic[controlCubeType];
        if (currentControlTotalSpawn >= controlCubeTarget)
        {
            return false;
        }

        // A column listed here gets no second control cube until the list is cleared by
        // ResetPositionListOfControlCube, so one refill call drops at most one control cube per
        // column.
        if (xPositionThatControlCubeExist.Contains(posX))
        {
            return false;
        }

        if (currentDestroyCubeCount >= tresholdPercentage)
        {
            return true;
        }

        return false;
    }
    private static List<CubeType> convertIntToCubeType(List<int> types, List<CubeType> excludeTypes)
    {
        List<CubeType> result = new List<CubeType>();
        foreach (int type in types)
        {
            CubeType typeToAdd = (CubeType)type;
            if (!excludeTypes.Contains(typeToAdd))
            {
                result.Add((CubeType)type);
            }
        }
        return result;
    }
    private static CubeType getRandomCubeDropType()
    {
        // The integer overload of Random.Range excludes its upper bound, so every index from 0 to
        // Count - 1 can be returned.
        int randIndex = Random.Range(0, possibleDropCubeType.Count);
        return possibleDropCubeType[randIndex];
    }

    /// <summary>
    /// state the column x position that this method spawns
    /// a control cube to be dropped forcefully
    /// this information will be used to not spawn control cube in these column
    /// </summary>
    /// <param name="posX">Position x in board</param>
    private static void addControlCubePosition(int posX)
    {
        if (!xPositionThatControlCubeExist.Contains(posX))
        {
            xPositionThatControlCubeExist.Add(posX);
        }
    }

    /// <summary>
    /// this is a temporary list that is used to store temporary position of spawning cube
    /// column position that could spawn any control cube should be stored in this list
    /// </summary>
    private static void addShouldSpawnControlCubeAtPosition(int posX)
    {
        if (!shouldSpawnControlCubePosition.Contains(posX))
        {
            shouldSpawnControlCubePosition.Add(posX);
        }
    }
}
