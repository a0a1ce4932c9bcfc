using System;
using System.Collections.Generic;

namespace VirtualPlayer
{
    public interface VPlayerBridge
    {
        bool LoadLevel(string levelName);   //This method should load specified level

        void Restart();                     //This method should restart level

        bool CanMakeMove();                 //This method should return true if action to move tile is triggered and can be done.

        int FindAllPossibleMoves(IGameBoard.OnNewMoveFoundDelegate NewFound);                //This method should try each swap on the board and call OnNewMoveFoundDelegate for each move found.

        bool EmulatePlayerMove(IGameTile SwapFrom, IGameTile SwapTo);

        void SetupEndLevelActions(Action<GameStats> OnLevelCleared, Action<GameStats> OnLevelFailed);  //This method sholuld INITIALIZE callbacks for the level end actions

        string GetLevelName();              //This method should return name of the level

        IGameBoard GetGameBoard();          //This method should return instance of IGameBoard interface.

        bool IsObjectiveTile(IGameTile tile);   //Is tile objective.

        bool IsBlocker(IGameTile tile);

        bool IsBreakableObstacle(IGameTile tile);   //Is tile breakable by 1 match near from any side (parimeter tile)

        bool HaveWallBetween(IGameTile a, IGameTile b); //Returns true if there is a wall between this two tiles

        void FillGatheredStatistics(List<CollectedStat> Stats);     //This method can be used to add more statistics to report.
    }
}
