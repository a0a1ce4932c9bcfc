/*
 * Mutable state for one bomb's blast: its cube type, step and name, the originating tile with its
 * walls, the affected tiles (also held as a list of lists) and wall lists, and flags recording
 * whether the origin and effect tile effects have played.
 */
using System.Collections.Generic;
namespace GameScenes.Data.Board.Interface
{
    public interface IBombSequence
    {
        CubeType Type { get; set; }
        int BombStep { get; set; }
        string Name { get; set; }
        bool IsPlayOriginTileEffectDone { get; set; }
        bool IsPlayEffectTileDone { get; set; }

        List<GenericBoardTileData> EffectTile { get; set; }
        GenericBoardTileData OriginateTile { get; set; }
        List<GenericWall> WallAtOriginalTile { get; set; }

        List<GenericBoardTileData> TileList { get; set; }
        List<List<GenericBoardTileData>> TileRaduisList { get; set; }

        List<List<GenericWall>> WallList { get; set; }

        //these flag prevent king bomb fire
        bool IsDelayForOriginalTile { get; set; }
        bool IsDelayForEffectTile { get; set; }
        /// <summary>
        /// IsThisCombineSequence marks a sequence as a combined one, separate from the two delay
        /// flags above.
        /// </summary>
        bool IsThisCombineSequence { get; set; }

        /// <summary>
        /// ModifierOperator and ModifierStep form one pair of settings, and UpdateModifierStep is
        /// the member that updates them.
        /// </summary>
        SequenceModifier.Operator ModifierOperator { get; set; }
        int ModifierStep { get; set; }
        void UpdateModifierStep();
        void CheckWallExistenseAndAddWallToList(List<GenericWall> wallList);
    }
}
