/*
 * Keeps the player's per-level and per-gate progress consistent with chapter and level
 * definitions, and answers queries and applies updates on it. Levels and gates share one node id
 * space, told apart by UserProgress.IsGateLevel, and chapters link them: a chapter's last level
 * leads to its gate, and the gate leads to the next chapter's first level. The constructor and
 * SetUserDataModel both run validateUserProgress, which trims and repairs the model before use.
 * Unlocks, score changes and play count changes raise events that a listener can forward, while
 * map pieces and permanent boosters go straight to PPLSDK.PlayerProgressStore. Lotto state is kept
 * apart from this, in PersistentStorage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UserProgressController{
    private UserProgress userProgress;

    private AdventureData adventureData;
    private List<LevelData> levelDataPack;

    /// <summary>
    /// Validation runs at once, so userProgress and adventureData must be usable here; with a null
    /// levelDataPack validation stops right after trimming.
    /// </summary>
    public UserProgressController(UserProgress userProgress, AdventureData adventureData, List<LevelData> levelDataPack){
        this.userProgress = userProgress;
        this.adventureData = adventureData;
        this.levelDataPack = levelDataPack;
        validateUserProgress();
    }

    /// <summary>
    /// Each is raised after the matching change is applied to the local model, and the raise is
    /// skipped when nobody is subscribed.
    /// </summary>
    public event Action<int> GateUnlockEvent;
    public event Action<int> LevelUnlockEvent;
    public event Action<int> IncreasePlayCountEvent;
    public event Action<int, int, bool> SetScoreEvent;

    public void SetUserDataModel(UserProgress userData){
        userProgress = userData;
        validateUserProgress();
    }

    /// <summary>
    /// Swapping the level pack does not revalidate progress; only the constructor and
    /// SetUserDataModel do that.
    /// </summary>
    public void SetLevelDataPack(List<LevelData> levelDataPack){
        this.levelDataPack = levelDataPack;
    }

    

    /// <summary>
    /// Returns false when level data or progress is missing, true otherwise. Trimming comes first
    /// so that nodes at or beyond the coming-soon and last-gate ids never count as the last
    /// unlocked node.
    /// </summary>
    private bool validateUserProgress(){
        // remove comming soon node

        // remove last gate node, because we just want to add in controller unlocked function only
        userProgress.UserLevelList.RemoveAll(l => l.NodeId >= LevelDataManager.ComingSoonNodeId);
        userProgress.UserGateList.RemoveAll(g => g.NodeId >= LevelDataManager.LastGateNodeId);

        if(levelDataPack == null || userProgress == null) return false;

        // At most one next node is unlocked per validation, and which check decides it depends on
        // the kind of the furthest node.
        UserNode lastNode = GetLastUnlockedNode();

        Debug.Log("Last Node " + lastNode.NodeId);
        int[] wordLevelIds = null;
        // An id of 0 unlocks its successor without any check.
        if(lastNode.NodeId == 0){
            UnlockNextLevel(lastNode.NodeId);
            wordLevelIds = adventureData.FindAll(a => a.LastLevelId < lastNode.NodeId).Select(g => g.GateId).ToArray();
        }
        else if(lastNode is UserLevel){
            UserLevel lastLevel = (UserLevel)lastNode;
            // Reaching the first score target counts as clearing the level: with targets [1000,
            // 2000, 3000], a high score of 1200 unlocks the next node.
            if(lastLevel.HighScore >= levelDataPack.Find( m => m.id == lastLevel.NodeId).scoreTarget[0]){
                UnlockNextLevel(lastLevel.NodeId);
            }
            // Gates of chapters that end before the last node lie behind the player; when the last
            // node is a gate, gates with a smaller id are taken instead.
            wordLevelIds = adventureData.FindAll(a => a.LastLevelId < lastNode.NodeId).Select(g => g.GateId).ToArray();
        }
        else if(lastNode is UserGate){
            UserGate lastGate = lastNode as UserGate;
            if(lastGate.BoughtMapPieces + lastGate.FriendMapPieceList.Count >= adventureData.Find( a => a.GateId == lastGate.NodeId ).NumberOfPassportRequired){
                UnlockNextLevel(lastGate.NodeId);
            }
            wordLevelIds = adventureData.FindAll(a => a.GateId < lastNode.NodeId).Select(g => g.GateId).ToArray();
        }
        else{
            Debug.Log("Mismatch last node type");
        }

        // Any earlier gate still short of pieces is unlocked and topped up with 3 pieces, locally
        // and in the store but without server reporting, so the path up to the current node stays
        // passable.
        foreach(int gateId in wordLevelIds){
            if(!CanPassGate(gateId)){
                SetLevelUnlocked(gateId, true, true);
                BuyMapPiece(gateId, 3, false);
            }
        }
        return true;
    }

    /// <summary>
    /// Returns null when the node has no entry yet; entries are created lazily by SetLevelUnlocked.
    /// </summary>
    public UserNode GetUserNode(int nodeId){
        if(!UserProgress.IsGateLevel(nodeId)){
            return userProgress.UserLevelList.Find( l => l.NodeId == nodeId);
        }
        else{
            return userProgress.UserGateList.Find( l => l.NodeId == nodeId);
        }
        
    }
    public bool IsNodeUnlocked(int nodeId){
        UserNode userNode = GetUserNode(nodeId);
        if(userNode == null) return false;
        return userNode.Unlocked;
    }

    /// <summary>
    /// Needs at least one unlocked level, because Last with a predicate throws when nothing
    /// matches; the gate list may be empty. The gate's chapter decides which is further: for a
    /// chapter ending at level 15, last level 16 wins over the gate, while last level 15 returns
    /// the gate.
    /// </summary>
    public UserNode GetLastUnlockedNode(bool isJustLevel = false){
        UserLevel lastLevel = userProgress.UserLevelList.OrderBy( n => n.NodeId).Last( m => m.Unlocked == true );
        if(isJustLevel) {
            return lastLevel;
        }
        
        UserGate lastGate = userProgress.UserGateList.OrderBy( n => n.NodeId).LastOrDefault( m => m.Unlocked == true );

        if(lastGate == null) return lastLevel;

        ChapterData chapterData = adventureData.Find( m => m.GateId == lastGate.NodeId );
        if(chapterData.LastLevelId < lastLevel.NodeId){
            return lastLevel;
        }
        else{
            return lastGate;
        }
    }

    /// <summary>
    /// Maps the furthest node id, level or gate, to its world through LevelDataManager.
    /// </summary>
    public int GetLastUnlocedkWorldId(){
        return LevelDataManager.GetWorldIdByLevelId(GetLastUnlockedNodeId());
    }

    public int GetLastUnlockedNodeId(bool isJustLevel = false){
        UserNode lastNode = GetLastUnlockedNode(isJustLevel);
        return lastNode.NodeId;
    }

    /// <summary>
    /// Steps back one node: a gate goes to its chapter's last level, a chapter's first level goes
    /// to the previous chapter's gate, and any other level goes to id minus one. With chapters 1-15
    /// and 16-30, level 16 yields the first chapter's gate; the first chapter's first level and an
    /// unknown gate return their own id.
    /// </summary>
    public int GetPreviousLevelId(int levelId){
        if(UserProgress.IsGateLevel(levelId)){
            ChapterData curChapter = adventureData.Find(m => m.GateId == levelId);
            if(curChapter == null) return levelId;
            return curChapter.LastLevelId;
        }
        else{
            ChapterData curChapter = adventureData.Find(m => m.FirstLevelId == levelId);
            if(curChapter != null){
                int chapterIndex = adventureData.IndexOf(curChapter);
                if(chapterIndex > 0 && chapterIndex < adventureData.Count){
                    ChapterData prevChapter = adventureData[chapterIndex-1];
                    return prevChapter.GateId;
                }
                return curChapter.FirstLevelId;
            }
            return levelId-1;
        }
    }

    /// <summary>
    /// Mirror of GetPreviousLevelId: a gate leads to the first level of the chapter with the next
    /// ChapterId, a chapter's last level leads to its gate, and other levels lead to id plus one.
    /// </summary>
    public int GetNextLevelId(int levelId){
        if(UserProgress.IsGateLevel(levelId)){
            int curChapterId = adventureData.Find(m => m.GateId == levelId).ChapterId;

            return adventureData.Find(m => m.ChapterId == curChapterId + 1).FirstLevelId;
        }
        else{
            ChapterData curChapter = adventureData.Find(m => m.LastLevelId == levelId);
            if(curChapter != null){
                return curChapter.GateId;
            }
            return levelId+1;
        }
    }

    /// <summary>
    /// Always fires the unlock event for the next node and returns its id.
    /// </summary>
    public int UnlockNextLevel(int levelId){
        int nextLevelId = GetNextLevelId(levelId);
        SetLevelUnlocked(nextLevelId, true);
        return nextLevelId;
    }

    /// <summary>
    /// Creates the node when it is absent, so unlocking is also how progress entries come into
    /// being. The event fires whenever requested, even if the node was already in that state.
    /// </summary>
    public void SetLevelUnlocked(int levelId, bool unlocked, bool toFireDataChangeEvent = true){
        if(!UserProgress.IsGateLevel(levelId)){
            UserLevel userLevel = userProgress.UserLevelList.Find( m => m.NodeId == levelId);
            if(userLevel == null){
                //add new node
                Debug.Log("add level "+levelId);
                userProgress.UserLevelList.Add(new UserLevel(levelId, unlocked));
            }
            else{
                userLevel.Unlocked = unlocked;
            }
            if(toFireDataChangeEvent && LevelUnlockEvent != null) LevelUnlockEvent(levelId);
        }
        else{
            UserGate userGate = userProgress.UserGateList.Find( m => m.NodeId == levelId);
            if(userGate == null){
                //add new node
                Debug.Log("add gate "+levelId);
                userProgress.UserGateList.Add(new UserGate(levelId, unlocked));
            }
            else{
                userGate.Unlocked = unlocked;
            }
            if(toFireDataChangeEvent && GateUnlockEvent != null) GateUnlockEvent(levelId);
        }
    }

    /// <summary>
    /// A lower or equal score is rejected unless forceUpdate is set, so a stored 500 with a new 500
    /// returns false; the event passes forceUpdate on. A missing level is not created.
    /// </summary>
    public bool SetLevelHighScore(int levelId, int highScore, bool forceUpdate = false){
        UserLevel userLevel = userProgress.UserLevelList.Find( m => m.NodeId == levelId);
        if(userLevel == null) {
            Debug.LogWarning("[UserProgress]Cannot set score. No level data for level id:"+levelId);
            return false;
        }
        if(!forceUpdate && userLevel.HighScore >= highScore) return false;
        userLevel.HighScore = highScore;

        // fire set score event
        if(SetScoreEvent != null) SetScoreEvent(levelId, highScore, forceUpdate);
        return true;
    }

    public int GetLevelHighScore(int levelId){
        UserLevel userLevel = userProgress.UserLevelList.Find( m => m.NodeId == levelId);
        if(userLevel != null) return userLevel.HighScore;
        return 0;
    }

    /// <summary>
    /// Only existing level nodes are counted, and the event fires after the increment.
    /// </summary>
    public void IncreaseLevelPlayCount(int levelId){
        UserLevel userLevel = userProgress.UserLevelList.Find( m => m.NodeId == levelId);
        if(userLevel != null) {
            userLevel.PlayCount ++;
            if(IncreasePlayCountEvent != null) IncreasePlayCountEvent(levelId);
        }
        else{
            Debug.LogWarning("User Level "+levelId+"Not Found");
        }
    }

    public int GetLevelPlayCount(int levelId){
        UserLevel userLevel = userProgress.UserLevelList.Find( m => m.NodeId == levelId);
        if(userLevel != null) return userLevel.PlayCount;
        return 0;
    }

    /// <summary>
    /// Local pieces are added first, then the same purchase goes to the store along with
    /// reportToServer as given.
    /// </summary>
    public void BuyMapPiece(int gateId, int mapPieces, bool reportToServer = false){
        UserGate userGate = userProgress.UserGateList.Find( m => m.NodeId == gateId);
        if(userGate != null) {
            userGate.BuyMapPieces(mapPieces);

            PPLSDK.PlayerProgressStore.BuyMapPieces(gateId, mapPieces, reportToServer);
        }
        else{
            Debug.LogWarning("User Gate Level "+gateId+"Not Found");
        }
    }

    /// <summary>
    /// A full gate takes no more pieces, and the local list changes only when the store accepts the
    /// friend's piece, which keeps both in step.
    /// </summary>
    public void AddFriendMapPiece(int gateId, string friendId){
        UserGate userGate = userProgress.UserGateList.Find( m => m.NodeId == gateId);
        if(userGate != null) {
            //check full or not
            if(CanPassGate(userGate)) return;

            if(PPLSDK.PlayerProgressStore.AddFriendMapPiece(gateId, friendId)){
                userGate.AddMapPiece(friendId);
            }
        }
        else{
            Debug.LogWarning("User Gate Level "+gateId+"Not Found");
        }
    }

    /// <summary>
    /// Clamped at zero: 3 required with 2 friend pieces and 2 bought gives -1, reported as 0. A
    /// missing gate also yields 0.
    /// </summary>
    public int GetMapPieceNeededToPass(int gateId){
        UserGate userGate = userProgress.UserGateList.Find( m => m.NodeId == gateId);
        if(userGate != null) {
            ChapterData chapterData = adventureData.Find( m => m.GateId == gateId );

            int neededMapPieces = chapterData.NumberOfPassportRequired - userGate.FriendMapPieceList.Count - userGate.BoughtMapPieces;

            return neededMapPieces <= 0 ? 0 : neededMapPieces;
        }
        else{
            Debug.LogWarning("User Gate Level "+gateId+"Not Found");
            return 0;
        }
    }

    /// <summary>
    /// The outcome is fixed now and only revealed later; the end time is UTC now plus the
    /// generator's waiting hours, stored as time text, a semicolon, then the bool text, which is
    /// the layout GetLottoResult parses.
    /// </summary>
    public LottoResult SetupLotto(ILottoGenerator lottoGenerator){
        // set the lotto result
        bool result = lottoGenerator.GetLottoResult();
        DateTime resultTime = DateTime.UtcNow.AddHours(lottoGenerator.WaitingTimeInHour());
        // save to persistent storage
        PersistentStorage.SetString("Lotto", resultTime.ToString() + ";" + result);

        LottoResult lottoResult = new LottoResult();
        lottoResult.Result = result;
        lottoResult.EndTime = resultTime;
        lottoResult.Status = LottoResult.LottoStatus.Pending;
        return lottoResult;
    }

    public LottoResult GetLottoResult(){
        LottoResult lottoResult = new LottoResult();

        if(!PersistentStorage.Exists("Lotto")){
            lottoResult.Status = LottoResult.LottoStatus.NoLotto;
        }
        else{
            // Field 0 is the end time and field 1 the result, as written by SetupLotto.
            string[] resultData = PersistentStorage.GetString("Lotto").Split(';');
            string formattedTime = resultData[0];
            DateTime resultTime;
            // A time that cannot be parsed falls back to MinValue, which lies in the past and so
            // reports Finished.
            if (!DateTime.TryParse(formattedTime, out resultTime))
            {
                resultTime = DateTime.MinValue;
            }
            lottoResult.Result = bool.Parse(resultData[1]);
            // EndTime is set only while pending; a finished lotto keeps the default value.
            if(resultTime > DateTime.UtcNow){
                lottoResult.Status = LottoResult.LottoStatus.Pending;
                lottoResult.EndTime = resultTime;
            }
            else{
                lottoResult.Status = LottoResult.LottoStatus.Finished;
            }
        }
        return lottoResult;
    }

    /// <summary>
    /// Removing the key makes GetLottoResult report NoLotto.
    /// </summary>
    public void ClearLotto(){
        PersistentStorage.DeleteKey("Lotto");
    }

    /// <summary>
    /// A gate without an entry counts as not passable.
    /// </summary>
    public bool CanPassGate(int gateId){
        UserGate userGate = userProgress.UserGateList.Find( m => m.NodeId == gateId);
        return CanPassGate(userGate);
    }
    public bool CanPassGate(UserGate gate){
        if(gate != null){
            //check full or not
            ChapterData chapterData = adventureData.Find( m => m.GateId == gate.NodeId );
            // Friend and bought pieces count equally toward NumberOfPassportRequired.
            return gate.FriendMapPieceList.Count + gate.BoughtMapPieces >= chapterData.NumberOfPassportRequired;
        }
        return false;
    }

    /// <summary>
    /// compareScore -1 means the stored high score is used. scoreTarget is read as three ascending
    /// thresholds: with [1000, 2000, 3000], a score of 2500 gives 2 stars and 3000 gives 3. Gates
    /// give one star per map piece, capped at 3.
    /// </summary>
    public int GetLevelStar(int levelId, int compareScore = -1){
        if(!UserProgress.IsGateLevel(levelId)){
            LevelData dataLevel = levelDataPack.Find(m => m.id == levelId);
            if(dataLevel == null) return 0;

            if(compareScore == -1){
                UserLevel userLevel = userProgress.UserLevelList.Find(m => m.NodeId == levelId);
                if(userLevel==null) return 0;
                compareScore = userLevel.HighScore;
            }

            if(dataLevel.scoreTarget[0] > compareScore) return 0;
            if(dataLevel.scoreTarget[1] > compareScore) return 1;
            if(dataLevel.scoreTarget[2] > compareScore) return 2;
            return 3;
        }
        else{
            UserGate userGate = userProgress.UserGateList.Find(g => g.NodeId == levelId);
            if(userGate==null) return 0;
            int starAmount = userGate.BoughtMapPieces + userGate.FriendMapPieceList.Count;
            return starAmount >= 3 ? 3 : starAmount;
        }
    }

    /// <summary>
    /// True only when level 1 is the furthest unlocked node and has never been played.
    /// </summary>
    public bool IsFreshStart(){
        bool result = GetLastUnlockedNodeId() == 1;
        result = result && GetLevelPlayCount(1) == 0;
        return result;
    }

    public string[] GetPermanentBoosters(){
        return userProgress.PermanentBoosterList.ToArray();
    }

    /// <summary>
    /// Duplicates are kept out of the local list, but the store is called every time.
    /// </summary>
    public void AddPermanentBooster(string pBooster){
        if(!userProgress.PermanentBoosterList.Contains(pBooster)) userProgress.PermanentBoosterList.Add(pBooster);
        PPLSDK.PlayerProgressStore.AddPermanentBooster(pBooster);
    }

    /// <summary>
    /// Play counts go through the handler singleton's controller and its event, while the unlocks
    /// here are silent, so no unlock events reach listeners. The count is raised before the unlock,
    /// so a level without a node yet is only logged. Every chapter gate is unlocked as well.
    /// </summary>
    public void UnlockAllLevel(){
        //unlock all level and gate
        foreach(LevelData level in levelDataPack){
            //if not comming soon
            if(level.id <= LevelDataManager.ComingSoonNodeId){
                //set play count++
                UserProgressHandler.GetInstance().Controller.IncreaseLevelPlayCount(level.id);
                SetLevelUnlocked(level.id, true, false);
            }
        }
        foreach(ChapterData chapter in adventureData){
            SetLevelUnlocked(chapter.GateId, true, false);
        }
    }

    /// <summary>
    /// Same pattern as UnlockAllLevel, limited to ids up to levelId and leaving gates untouched.
    /// </summary>
    public void UnlockAllLevelToLevelId(int levelId){
        //unlock all level up to the given level
        foreach(LevelData level in levelDataPack){
            if(level.id <= levelId){
                //set play count++
                UserProgressHandler.GetInstance().Controller.IncreaseLevelPlayCount(level.id);
                SetLevelUnlocked(level.id, true, false);
            }
        }
    }

    /// <summary>
    /// Relocks levels silently; gates, level 1 and ids beyond the coming-soon id keep their state.
    /// </summary>
    public void LockAllLevel(){
        //lock all level except the first one
        foreach(LevelData level in levelDataPack){
            //if not comming soon and not the first level
            if(level.id <= LevelDataManager.ComingSoonNodeId && level.id!=1){
                SetLevelUnlocked(level.id, false, false);
            }
        }
    }
}
