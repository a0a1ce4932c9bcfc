/*
 * Groups matched cube lines into bomb patterns, one cube type at a time. For each type, lines are
 * split by axis, and crossing horizontal and vertical lines that share joint tiles are merged into
 * patterns. Any remaining line that meets the configured minimum length becomes a pattern of its
 * own. A separate method strips from a combine list every line a given pattern already holds.
 */
using System.Collections.Generic;
using System.Linq;
using GameScenes.Data.Board;
public class TilebombPatternUtil {
	/// <summary>
	/// Scratch list shared by every call to DeleteCombineDataThatAlreadyExistInBombPattern and
	/// cleared at the start of each one.
	/// </summary>
	static List<CombineCubeData> deleteCombineList = new List<CombineCubeData> ();
	public static List<CombinePatternData> CreateCombinePatternFromCombineList(List<CombineCubeData> combineList){
		List<CombinePatternData> tileBombPatterns = new List<CombinePatternData>();

		// A null list returns an empty result instead of throwing.
		if(combineList != null){
			//Loop every CubeType
			foreach(CubeType currentCubeType in System.Enum.GetValues(typeof(CubeType))){
				var targetTypes = combineList.Where(cl => cl.CombineCubeType == currentCubeType);
				var horizontalList = targetTypes.Where(cl => cl.CombineAxis == CombineCubeData.Axis.Horizontal).ToList();
				var verticalList = targetTypes.Where(cl => cl.CombineAxis == CombineCubeData.Axis.Vertical).ToList();
				List<CombinePatternData> patternList = GeneratePatternDataFromHorizontalAndVerticalCombineData(horizontalList,verticalList);
				if(patternList.Count > 0){
					tileBombPatterns.AddRange(patternList);
				}
			}
		}
		return tileBombPatterns;
	}
	public static List<CombineCubeData> DeleteCombineDataThatAlreadyExistInBombPattern(CombinePatternData pattern, List<CombineCubeData> combineList){
		deleteCombineList.Clear ();
		foreach (CombineCubeData combine in combineList) {
			if(pattern.IsCombineIsAlreadyInside(combine)){
				deleteCombineList.Add(combine);
			}
		}
		// Matches are gathered first and removed afterwards, because removing from combineList
		// while enumerating it would throw InvalidOperationException.
		foreach (CombineCubeData combine in deleteCombineList) {
			combineList.Remove(combine);
		}
		// The caller's list is changed in place, and the same instance is returned.
		return combineList;
	}
	private static List<CombinePatternData> GeneratePatternDataFromHorizontalAndVerticalCombineData(List<CombineCubeData> horizontalList, List<CombineCubeData> verticalList){
		//if we have both
		List<CombinePatternData> patternList = new List<CombinePatternData>();

		// Crossing pairs of lines become patterns here; lines left out of every crossing
		// are checked against the bomb length below.
		if (verticalList.Count > 0 && horizontalList.Count > 0) {
			foreach (CombineCubeData horizontalCombine in horizontalList) {
				foreach (CombineCubeData verticalCombine in verticalList) {
					if (horizontalCombine.IsConbineCubeDataCanConnect (verticalCombine)) {
						var jointTiles = horizontalCombine.GetJointTiles (verticalCombine);
						if (jointTiles.Count > 0) {
							// If either line already belongs to a pattern, the new crossing joins
							// that pattern, so a chain of crossings grows into one pattern.
							CombinePatternData tempPattern = patternList.FirstOrDefault(p=>p.IsCombineIsAlreadyInside(verticalCombine)||p.IsCombineIsAlreadyInside(horizontalCombine));
							if(tempPattern!=null){
								tempPattern.AddJoints(jointTiles);
								tempPattern.AddCombineCubeData(verticalCombine);
								tempPattern.AddCombineCubeData(horizontalCombine);
							}else{
								//Make The Pattern from this CombinePatterData
								CombinePatternData newPattern = new CombinePatternData ();
								newPattern.AddJoints (jointTiles);
								newPattern.AddCombineCubeData (horizontalCombine);
								newPattern.AddCombineCubeData (verticalCombine);
								patternList.Add (newPattern);
							}
						}
					}
				}
			}
		}
			// With a minimum of 4, an uncrossed horizontal line of 4 tiles becomes its own
			// pattern, while a line of 3 is dropped.
			if(horizontalList.Count > 0){
				foreach(CombineCubeData horizontalCombine in horizontalList){
					// If GameConfig.inst is null, no single-line patterns are made.
					if(GameConfig.inst!=null && horizontalCombine.TileList.Count>=GameConfig.inst.DefaultMinimumCubesForCreateBomb && !patternList.Any(p=>p.IsCombineIsAlreadyInside(horizontalCombine))){
						CombinePatternData newPattern = new CombinePatternData ();
						newPattern.AddCombineCubeData (horizontalCombine);
						patternList.Add (newPattern);
					}
				}
			}
			if(verticalList.Count > 0){
				foreach(CombineCubeData verticalCombine in verticalList){
					if(GameConfig.inst!=null && verticalCombine.TileList.Count>=GameConfig.inst.DefaultMinimumCubesForCreateBomb && !patternList.Any(p=>p.IsCombineIsAlreadyInside(verticalCombine))){
						CombinePatternData newPattern = new CombinePatternData ();
						newPattern.AddCombineCubeData (verticalCombine);
						patternList.Add (newPattern);
					}
				}
			}
		return patternList;
	}
}
