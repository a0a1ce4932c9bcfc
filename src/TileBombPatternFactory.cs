/*
 * Assigns a bomb cube type to each combined match pattern, changing the patterns in place and
 * returning the same list. A pattern built from one combine becomes a super bomb when its total
 * length reaches MINIMUMLENGTH_SUPERBOMB, and otherwise a horizontal or vertical tile bomb
 * according to the combine's axis. A pattern with two or more combines becomes a cross or surround
 * bomb, decided by checking the neighbours of its joints.
 */
using System.Collections.Generic;
using System.Linq;
using GameScenes.Data.Board;
using UnityEngine;

public class TileBombPatternFactory
{
    public const int MINIMUMLENGTH_SUPERBOMB = 5;

    public enum ArmDirection
    {
        Up, Down, Left, Right
    }

    public TileBombPatternFactory() { }

    /// <summary>
    /// Answers a list of combine tile bomb pattern
    /// </summary>
    /// <param name="currentPatterns">Is a list of combine patterns</param>
    /// <returns>Combine bombtile data </returns>
    public static List<CombinePatternData> DefineBombTypeFromPattern(List<CombinePatternData> currentPatterns)
    {
        foreach (CombinePatternData patterns in currentPatterns)
        {
            // Sigle bomb tile pattern
            if (patterns.CombineList.Count == 1)
            {
                // The length check runs first, so a single line of five or more becomes a super
                // bomb whatever its axis.
                if (IsThisPatternIsSuperBomb(patterns))
                {
                    patterns.BombType = CubeType.SuperTileBomb;
                }
                else if (IsThisPatternIsHorizontalTileBomb(patterns))
                {
                    patterns.BombType = CubeType.HorizontalTilebomb;
                }
                else if (IsThisPatternIsVerticalTileBomb(patterns))
                {
                    patterns.BombType = CubeType.VerticalTilebomb;
                }
            }
            // Cross or surround tile bomb pattern
            else if (patterns.CombineList.Count >= 2)
            {
                patterns.BombType = IsPatternIsCrossTileOrSurroundTile(patterns);
            }
        }
        return currentPatterns;
    }

    private static bool IsThisPatternIsSuperBomb(CombinePatternData currentPattern)
    {
        if (currentPattern != null && currentPattern.TotalLength >= MINIMUMLENGTH_SUPERBOMB)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Bomb direction is the opposite of the match axis: a vertical combine yields a horizontal
    /// tile bomb.
    /// </summary>
    private static bool IsThisPatternIsHorizontalTileBomb(CombinePatternData currentPattern)
    {
        // Only 1 combine and it is vertical combine
        if (currentPattern != null && currentPattern.CombineList.Count == 1 && currentPattern.CombineList.First().CombineAxis == CombineCubeData.Axis.Vertical)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mirror of the horizontal check: a horizontal combine yields a vertical tile bomb.
    /// </summary>
    private static bool IsThisPatternIsVerticalTileBomb(CombinePatternData currentPattern)
    {
        // Only 1 combine and it is horizontal combine
        if (currentPattern != null && currentPattern.CombineList.Count == 1 && currentPattern.CombineList.First().CombineAxis == CombineCubeData.Axis.Horizontal)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// For every joint, counts how many of its four orthogonal neighbours lie inside the pattern
    /// and expects exactly two per joint for a cross. One joint with pattern neighbours above and
    /// to the right gives a count of 2, which equals 1*2, so the result is CrossTilebomb. A joint
    /// with three pattern neighbours gives 3, which differs, so the result is SurroundTileBomb.
    /// </summary>
    private static CubeType IsPatternIsCrossTileOrSurroundTile(CombinePatternData currentPattern)
    {
        var jointNum = currentPattern.Joints.Count*2;
        var count = 0;


        foreach (var joint in currentPattern.Joints)
        {
            foreach (ArmDirection dir in System.Enum.GetValues(typeof(ArmDirection)))
            {
                var nextPositionX = (int)joint.PositionInBoard.x;
                var nextPositionY = (int)joint.PositionInBoard.y;
                switch (dir)
                {
                    case ArmDirection.Up:
                        // Up subtracts one from y, so board rows grow downward.
                        nextPositionY -= 1;
                        break;
                    case ArmDirection.Down:
                        nextPositionY += 1;
                        break;
                    case ArmDirection.Left:
                        nextPositionX -= 1;
                        break;
                    case ArmDirection.Right:
                        nextPositionX += 1;
                        break;
                }

                if (currentPattern.IsPositionIsExistinPattern(nextPositionX, nextPositionY))
                {
                    count ++;
                }
            }
        }
             
        if (count == jointNum)
        {
            return CubeType.CrossTilebomb;
        }
        return CubeType.SurroundTileBomb;
    }

}
