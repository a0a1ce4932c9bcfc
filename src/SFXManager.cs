/*
 * Spawns pooled visual effects for a board game and returns each one to its pool once it has
 * finished. The pool types are from PathologicalGames PoolManager. The SFXManager component is a
 * scene-persistent singleton. It keeps one SFXPool per effect family, and four SFXGroup objects
 * for particles, texts, webs and sands. Each Play method follows the same order: it creates the
 * spawn pool lazily, then the prefab pool, then spawns at a fixed Z and scales the instance.
 * Grouped effects are tracked as transforms and checked each frame by a per-group predicate. Other
 * effects are wrapped in AbstractGameSFXObject subclasses held in sfxEffectList, which Update
 * scans to fire booster callbacks and despawn finished objects by their runtime type.
 */
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using UnityEngine;

/// <summary>
/// Awake publishes the instance, and Start builds all groups, pools and lists. Every Play method
/// dereferences those fields, so none may be called before Start has run.
/// </summary>
public class SFXManager : MonoBehaviour {
    /// <summary>
    /// Wraps one lazily created SpawnPool and remembers which prefab indices already have a prefab
    /// pool, so repeated Play calls do no setup work after the first.
    /// </summary>
    private class SFXPool
    {
        public SpawnPool spawnPool;
        /// <summary>
        /// Holds indices into whatever prefab array the caller passes. The single-prefab overload
        /// uses 0 as its key, so both overloads share that slot within one SFXPool.
        /// </summary>
        private List<int> prefabsLoaded;
        
        public SFXPool()
        {
            spawnPool = null;
            prefabsLoaded = new List<int>();
        }
        
        public void CreateSpawnPool(string poolName, Transform poolXform)
        {
            // Only the first call creates and parents the pool. Later calls, even with a different
            // name or parent, keep the original.
            if (spawnPool != null)
                return;
            spawnPool = PoolManager.Pools.Create(poolName);
            spawnPool.transform.parent = poolXform;
            // The pool is reparented under the caller's transform, so its scale is reset to one
            // and it inherits only the parent's scale.
            spawnPool.transform.localScale = Vector3.one;
        }     
        
        public void CreatePrefabPool(Transform[] prefabs, int prefabIndex)
        {
            // The array is indexed before the loaded check, so an out-of-range index throws even
            // when that slot would otherwise be skipped.
            var prefab = prefabs[prefabIndex];
            
            if (prefabsLoaded.Contains(prefabIndex))
                return;
            prefabsLoaded.Add(prefabIndex);
            createPrefabPool(prefab);
        }

        public void CreatePrefabPool(Transform prefab)
        {
            // Records the fixed key 0, so after the first call any later prefab passed here is
            // skipped. For example, PlayBlockBlastFX always passes the same prefab, so it sets up
            // once.
            if (prefabsLoaded.Contains(0))
                return;
            prefabsLoaded.Add(0);
            createPrefabPool(prefab);
        }
            
        public Transform SpawnSFX(Transform prefab, Vector3 pos)
        {
            var sfx = spawnPool.Spawn(prefab, pos, Quaternion.identity);
            // The spawned transform is parented back to the pool root on every spawn, so reused
            // instances always sit under the same pool.
            sfx.parent = spawnPool.transform;
            return sfx;
        }
        
        public void DespawnSFX(Transform xform)
        {
            spawnPool.Despawn(xform);
        }
        
        private void createPrefabPool(Transform prefab)
        {
            // A second check against the SpawnPool itself guards against registering a prefab that
            // already has a prefab pool, whatever index it was recorded under.
            if (spawnPool.GetPrefabPool(prefab) != null)
                return;
            
            var prefabPool = new PrefabPool(prefab);
            spawnPool.CreatePrefabPool(prefabPool);
        }
    }
    
    /// <summary>
    /// Tracks live instances of one prefab array whose end cannot be read from a wrapper object.
    /// Each frame, Update asks a caller-supplied predicate whether each instance is still running.
    /// </summary>
    private class SFXGroup
    {
        public delegate bool IsSFXRunning(Transform xform);
        
        public Transform[] prefabs;
        public SFXPool sfxPool;
        /// <summary>
        /// Holds every instance spawned through SpawnSFX until Update finds it finished.
        /// </summary>
        public List<Transform> transforms;
        /// <summary>
        /// Holds finished instances for the current Update pass only. They are removed from
        /// transforms after the foreach ends, because removing during enumeration would throw.
        /// </summary>
        private List<Transform> destroyList;
        
        public SFXGroup(Transform[] prefabList)
        {
            prefabs = prefabList;
            sfxPool = new SFXPool();
            transforms = new List<Transform>();
            destroyList = new List<Transform>();
        }
        
        public void CreateSpawnPool(string poolName, Transform poolXform)
        {
            sfxPool.CreateSpawnPool(poolName, poolXform);
        }

        public void CreatePrefabPool(int prefabIndex)
        {
            sfxPool.CreatePrefabPool(prefabs, prefabIndex);
        }
        
        public Transform SpawnSFX(int prefabIndex, Vector3 pos)
        {
            // The index selects both the prefab and, in CreatePrefabPool, the loaded key, so
            // callers must pass the same index to both methods.
            var sfx = sfxPool.SpawnSFX(prefabs[prefabIndex], pos);
            transforms.Add(sfx);
            return sfx;
        }
        
        public void Update(IsSFXRunning isSFXRunning)
        {
            // An instance is despawned at once when the predicate returns false, but it leaves the
            // tracking list only in clearDestroyList, after the loop.
            foreach (var transform in transforms)
            {
                if (!isSFXRunning(transform))
                    addToDestroyList(transform, sfxPool.spawnPool);
            }
            clearDestroyList(transforms);
        }
        
        private void addToDestroyList(Transform xform, SpawnPool spawnPool)
        {
            destroyList.Add(xform);
            spawnPool.Despawn(xform);
        }
        
        private void clearDestroyList(List<Transform> xfromList)
        {
            // Each finished transform is removed once. The list is then cleared so that the next
            // frame starts empty.
            foreach (var transform in destroyList)
                xfromList.Remove(transform);
            destroyList.Clear();
        }       
    }
    
    /// <summary>
    /// Set in Awake, so the most recently awoken SFXManager is the one other code reaches through
    /// this field.
    /// </summary>
    public static SFXManager inst;
    public Transform[] particleFxPrefabs;
    public Transform[] textFxPrefabs;
    public Transform[] webFxPrefabs;
    public Transform[] sandFxPrefabs;
    public Transform[] streakFxPrefabs;
    /// <summary>
    /// Holds several interchangeable prefabs; PlayBombBlastFX picks one at random for each blast.
    /// </summary>
    public Transform[] bombBlastFxPrefab;
    public Transform[] blockerBreakPrefabs;
    public Transform blockBlastPrefab;
    public Transform thunderPrefab;
    public Transform[] boosterFxPrefabs;
    public Transform[] bossFxPrefabs;
    public Transform TotalCombinationFXPrefab;
    public Transform GhostFxPrefab;

    /// <summary>
    /// These four groups own their own pools and use the per-frame predicates in Update, instead of
    /// sfxEffectList.
    /// </summary>
    private SFXGroup particles;
    private SFXGroup texts;
    private SFXGroup webs;
    private SFXGroup sands;

    private SFXPool streakFxPool;
    private SFXPool bombBlastFXPool;
    private SFXPool blockerBreakFxPool;
    private SFXPool blockBlastFxPool;
    private SFXPool boosterFxPool;
    private SFXPool bossFxPool;
    private SFXPool totalCombinationFxPool;

    /// <summary>
    /// Holds every wrapped effect that is still playing or waiting to be despawned; the booster
    /// queries below search this list.
    /// </summary>
    private List<AbstractGameSFXObject> sfxEffectList;

    /// <summary>
    /// Collects finished effects during the Update scan so that sfxEffectList is changed only after
    /// the index loop ends.
    /// </summary>
    private List<AbstractGameSFXObject> destroySfxEffectList;

    private const int webFxZPos = 600;
    private const int particleFxZPos = -30;
    private const int sandFxZPos = 600;
    private const int streakFxZPos = 600;
    private const int totalComboFxZPos = 700;
    private const int textFxZPos = 590;
    private const int BLOCKER_BREAK_ZPOS = 600;
    /// <summary>
    /// PlayTotalCombinationFX shows nothing for combo counts below this value, for example 3.
    /// </summary>
    private const int MINIMUN_TOTALCOMBO = 4;

    public delegate void BoosterFxObjectIsDestroyDelegate(BOOSTER_FX_TYPE boosterType, Vector2 targetPositionInBoard , CubeType cubeType);
    /// <summary>
    /// Each of these two callbacks is a single slot: setting one replaces the previous handler
    /// rather than adding to it.
    /// </summary>
    private BoosterFxObjectIsDestroyDelegate boosterFxObjectDestroy = null;
    private BoosterFxObjectIsDestroyDelegate boosterMiddleStateFxObject = null;

    #region SwitchMaterialStuff
    public Material SpriteSwitchMaterial;
    public Material FontSwitchMaterial;
    #endregion
    
    private void Awake()
    {
        inst = this;
        // The manager survives scene loads. Particle effects are parented to it, so they persist
        // too, while the other pools are parented to the current scene.
        DontDestroyOnLoad(this);
    }

    private void Start()
    {
        // The manager's scale matches the app scale, and particle effects are children of this
        // transform, so they inherit it.
        transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f); 
        particles = new SFXGroup(particleFxPrefabs);
        texts = new SFXGroup(textFxPrefabs);
        webs = new SFXGroup(webFxPrefabs);
        sands = new SFXGroup(sandFxPrefabs);
        
        streakFxPool = new SFXPool();
        bombBlastFXPool = new SFXPool();
        blockerBreakFxPool = new SFXPool();
        blockBlastFxPool = new SFXPool();
        boosterFxPool = new SFXPool();
        bossFxPool = new SFXPool();
        sfxEffectList = new List<AbstractGameSFXObject>();
        destroySfxEffectList = new List<AbstractGameSFXObject>();
       
        totalCombinationFxPool = new SFXPool();
    }
    
    private void Update()
    {
        // Each predicate decides that an instance has finished: a particle system has stopped, the
        // text animation is no longer playing, or the web or sand child has dropped below a local
        // Y of -1000.
        particles.Update((particle) => { return !particle.GetComponent<ParticleSystem>().isStopped; });
        texts.Update((text) => { return text.Find("TextMesh").GetComponent<Animation>().isPlaying; });
        webs.Update((web) => { return (web.Find("web").localPosition.y >= -1000f); } );
        sands.Update((sand) => { return (sand.Find("Top").localPosition.y >= -1000f); } );

        // An index loop reads the list without changing it. Removal waits for the pass after the
        // loop, so no element is skipped.
        for (int i = 0 ; i < sfxEffectList.Count ; i ++)
        {
            var sfxFX = sfxEffectList[i]; 
            // The middle-state check runs on every frame in which the effect is triggered, so the
            // middle-state callback can fire on each of those frames.
            if (sfxFX != null && sfxFX.IsPlayEffectTrigger) 
                CheckMiddleStateOfFXObjectInPool(sfxFX);
            // An effect is despawned only once it has been triggered and reports that it is no
            // longer playing. Null entries and untriggered effects stay in the list.
            if (sfxFX == null || !sfxFX.IsPlayEffectTrigger || sfxFX.IsSFXPlaying())
                continue;
            destroySfxEffectList.Add(sfxFX);
            DeSpawnIGameSFXObjectInPool(sfxFX);
        }
        
        
        // Null entries were never added to the destroy list, and this loop also skips any nulls
        // before removing.
        foreach (var sfx in destroySfxEffectList)
        {
            if(sfx != null)
                sfxEffectList.Remove(sfx);
        }
        destroySfxEffectList.Clear();
        
    }

    public void PlayParticleFX(PARTICLE_FX_TYPE type, float x, float y, float z, int materialIndex , int targetPS = 0)
    {
        // Particles go under the persistent manager rather than the current scene, unlike every
        // other pool here.
        particles.CreateSpawnPool("particleFx", this.transform);
        particles.CreatePrefabPool((int)type);
        // Uses the fixed particle Z constant rather than the z argument.
        var particle = particles.SpawnSFX((int)type, new Vector3(x, y, particleFxZPos));
        particle.localScale = Vector3.one * Main.BOARD_SCALE / 2.9f;
        // The same materialIndex chooses both the texture and the color. targetPS is passed
        // through to SwitchColor only.
        particle.GetComponent<ParticleResize>().SwitchTexture(materialIndex);
        particle.GetComponent<ParticleResize>().SwitchColor(materialIndex , targetPS);
        // Play is called explicitly so that a reused, stopped instance restarts. The particles
        // group relies on isStopped to detect the end.
        particle.GetComponent<ParticleSystem>().Play();
    }

    public void PlayTextFX(TEXT_FX_TYPE type, float x, float y, string customText = null)
    {
        texts.CreateSpawnPool("textFx", SceneManager.inst.currentScene.transform);
        texts.CreatePrefabPool((int)type);
        
        // Adds an offset of -20 to 19 on each axis, because the integer Random.Range excludes its
        // upper bound. This keeps overlapping texts from stacking exactly.
        var randomPos = (Vector2)(new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-20, 20)));
        // customText must parse as an integer when given. For "1000", t is 0.5, so the scale is
        // 2.15 and the Z offset is -0.5. For "4000", t is 2: Lerp clamps the scale at 2.5, but
        // LerpUnclamped moves Z to -2, so larger numbers draw further forward.
        float t = customText != null ? int.Parse(customText) / 2000f : 0f;
        float textScale = Mathf.Lerp(1.8f, 2.5f, t);
        float textZOffset = Mathf.LerpUnclamped(0, -1f, t);
        var text = texts.SpawnSFX((int)type, new Vector3(x + randomPos.x, y + randomPos.y, textFxZPos + textZOffset));
        if (customText != null)
        {
            var textParticleMesh = text.Find("TextMesh").GetComponent<tk2dTextMesh>();
            Color c = textParticleMesh.color;
            // Full opacity is restored on the reused instance before its text is replaced.
            c.a = 1f;
            textParticleMesh.color = c;
            textParticleMesh.text = customText;
        }
        text.localScale = Vector3.one * textScale * Main.BOARD_SCALE / 0.9f;
    }

    public void PlayWebBreak(float x, float y)
    {
        webs.CreateSpawnPool("webFx", SceneManager.inst.currentScene.transform);
        webs.CreatePrefabPool(0);
        // The spawn point is lowered by 35 scaled units from the given y.
        var web = webs.SpawnSFX(0, new Vector3(x, y - 35f * Main.APP_SCALE, webFxZPos));
        web.localScale = Vector3.one * 0.65f * Main.BOARD_SCALE / 0.9f;
        // Resets the falling child, because the webs predicate treats the effect as finished once
        // that child drops below -1000.
        web.Find("web").GetComponent<Falling>().reset();
    }
    
    public void PlayMudFX(float x, float y)
    {
        // Mud and tar are the particle effect with a fixed type and material index 0. The -10
        // passed as z is overridden by the particle Z constant.
        PlayParticleFX(PARTICLE_FX_TYPE.MUD_PARTICLE, x, y, -10f, 0);        
    }

    public void PlayTarFX(float x, float y)
    {
        PlayParticleFX(PARTICLE_FX_TYPE.TAR_PARTICLE, x, y, -10f, 0);       
    }
    
    public void PlayStreakFX(STREAK_FX_TYPE type, float x, float y, float scale = 1f )
    {
        streakFxPool.CreateSpawnPool("streakFx", SceneManager.inst.currentScene.transform);
        int s = (int)type;
        // The COLOR type always uses prefab slot 2, whatever its enum value. Every other type uses
        // its enum value as the index.
        if(type == STREAK_FX_TYPE.COLOR)
            s = 2;
        streakFxPool.CreatePrefabPool(streakFxPrefabs,s);
        Vector3 position = new Vector3(x, y, streakFxZPos);
        // The spawned instance is wrapped, triggered with PlaySFX and listed, so Update will
        // despawn it into streakFxPool when it finishes.
        var streak = streakFxPool.SpawnSFX(streakFxPrefabs[(s)], position);
        var streakfxObject = new StreakFXObject(streak);
        streak.localScale = Vector3.one ;
        streakfxObject.SfxType = type;
        streakfxObject.PlaySFX();
        sfxEffectList.Add(streakfxObject);
    }

    public void PlayBossFX(BOSS_FX_TYPE type, float x, float y, float scale = 1f)
    {
        bossFxPool.CreateSpawnPool("bossFx", SceneManager.inst.currentScene.transform);
        int s = (int)type;
        bossFxPool.CreatePrefabPool(bossFxPrefabs, s);
        // Boss effects share the streak Z depth but use their own pool.
        Vector3 position = new Vector3(x, y, streakFxZPos);
        var boss = bossFxPool.SpawnSFX(bossFxPrefabs[s], position);
        var boosterfxObject = new BossFxObject(boss);
        boss.localScale = Vector3.one;
        boosterfxObject.SfxType = type;
        boosterfxObject.PlaySFX();
        sfxEffectList.Add(boosterfxObject);
    }

    public void PlayBoosterFX(BOOSTER_FX_TYPE type, float x, float y, Vector2 positionInBoard, float scale = 1f, CubeType cubeType = CubeType.None)
    {
        boosterFxPool.CreateSpawnPool("boosterFx", SceneManager.inst.currentScene.transform);

        int s = (int)type;
        boosterFxPool.CreatePrefabPool(boosterFxPrefabs, s);
        Vector3 position = new Vector3(x, y, streakFxZPos);
        var booster = boosterFxPool.SpawnSFX(boosterFxPrefabs[s], position);
        var boosterfxObject = new BoosterFXObject(booster);
        // The key is the board position formatted as "x:y", for example "3:5" for (3, 5). The
        // booster queries rebuild the key the same way from their float arguments, so both sides
        // must use the same coordinates.
        boosterfxObject.BoosterKey = positionInBoard.x + ":" + positionInBoard.y;
        boosterfxObject.PositionInBoard = positionInBoard;
        boosterfxObject.AttachCubeType = cubeType;
        booster.localScale = Vector3.one ;
        boosterfxObject.SfxType = type;
        boosterfxObject.PlaySFX();
        sfxEffectList.Add(boosterfxObject);
    }

    /// <summary>
    /// Matches on type alone, regardless of position or playing state.
    /// </summary>
    public bool IsAnyBoosterFXStillExistInPlayList(BOOSTER_FX_TYPE type)
    {
        foreach (var sfx in sfxEffectList)
        {
            if (sfx is BoosterFXObject)
            {
                var boosterFx = (BoosterFXObject)sfx;
                if(boosterFx.SfxType == type)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Called from Update's despawn step with the booster's type, board position and cube type,
    /// just before the instance returns to its pool.
    /// </summary>
    public void SetupBoosterDestroyCallBack(BoosterFxObjectIsDestroyDelegate callback)
    {
        boosterFxObjectDestroy = callback;
    }

    /// <summary>
    /// Called from Update on every frame in which a listed booster reports its second state.
    /// </summary>
    public void SetupMiddleStateBoosterCallBack(BoosterFxObjectIsDestroyDelegate callback)
    {
        boosterMiddleStateFxObject = callback;
    }

    public void UnbindAllCallBack()
    {
        boosterFxObjectDestroy = null;
        boosterMiddleStateFxObject = null;
    }

    /// <summary>
    /// Returns true only when a listed booster matches the "x:y" key and type, is still playing,
    /// and has been triggered. A booster that has stopped but is not yet despawned counts as not
    /// playing.
    /// </summary>
    public bool IsBoosterEffectIsPlaying(BOOSTER_FX_TYPE type, float x, float y)
    {
        foreach (var sfx in sfxEffectList)
        {
            if (sfx is BoosterFXObject)
            {
                var boosterFx = (BoosterFXObject)sfx;
                var boosterKey = x + ":" + y;
                var isBoosterObject = sfx is BoosterFXObject;
                var isBoosterKeySame = (boosterFx.BoosterKey == boosterKey);
                var isBoosterTypeMatch = (((BoosterFXObject) sfx).SfxType == type);
                var isSfxPlaying = boosterFx.IsSFXPlaying();
                if (isSfxPlaying)
                {
                    if (isBoosterObject)
                    {
                        if(isBoosterKeySame)
                        {
                            if (sfx.IsPlayEffectTrigger)
                            {
                                if (isBoosterTypeMatch)
                                {
                                    return true;
                                }
                            }
                        }
                    }                    
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true when a listed booster with the same key and type has reached its middle state.
    /// </summary>
    public bool IsBoosterEffectIsPlayingInMiddleState(BOOSTER_FX_TYPE type, float x, float y)
    {
        foreach (var sfx in sfxEffectList)
        {
            if (sfx is BoosterFXObject)
            {
                var boosterFx = (BoosterFXObject)sfx;
                var boosterKey = x + ":" + y;
                var isBoosterObject = sfx is BoosterFXObject;
                var isBoosterKeySame = (boosterFx.BoosterKey == boosterKey);
                var isBoosterTypeMatch = (((BoosterFXObject)sfx).SfxType == type);
                var isBoosterState2 = boosterFx.IsReachState2();
                if (isBoosterObject && isBoosterKeySame && isBoosterTypeMatch && isBoosterState2)
                    return true;
                
            }
        }
        return false;
    }
    
    /// <summary>
    /// Unlike the two checks above, this one ignores playing and trigger state, so it stays true
    /// until Update removes the entry.
    /// </summary>
    public bool IsBoosterIsExistInPlayList(BOOSTER_FX_TYPE type, float positionInBoardX, float positionInBoardY)
    {
        var boosterKey = positionInBoardX + ":" + positionInBoardY;
        var existBooster = sfxEffectList.FirstOrDefault(b => ((b is BoosterFXObject) && (((BoosterFXObject)b).BoosterKey == boosterKey)) && (((BoosterFXObject)b).SfxType == type));
        if (existBooster != null)
        {
            return true;
        }
        return false;
    }

    public void PlayBlockerBreakFX(int blockLevel, float x, float y)
    {
        blockerBreakFxPool.CreateSpawnPool("blockerBreakFx", SceneManager.inst.currentScene.transform);
        // blockLevel is used directly as the prefab index, so it must lie within
        // blockerBreakPrefabs.
        blockerBreakFxPool.CreatePrefabPool(blockerBreakPrefabs, blockLevel);
        Vector3 position = new Vector3(x, y, BLOCKER_BREAK_ZPOS);
        var blocker = blockerBreakFxPool.SpawnSFX(blockerBreakPrefabs[blockLevel], position);
        blocker.localScale = Vector3.one ;
        var blockerFXObject = new BlockerBreakFXObject(blocker);
        blockerFXObject.PlaySFX();
        sfxEffectList.Add(blockerFXObject);
    }
    
    public void PlayBlockBlastFX(float x, float y)
    {
        blockBlastFxPool.CreateSpawnPool("blockBlastFx", SceneManager.inst.currentScene.transform);
        // Uses the single-prefab overload, because block blasts have only one prefab.
        blockBlastFxPool.CreatePrefabPool(blockBlastPrefab);
        Vector3 position = new Vector3(x, y, BLOCKER_BREAK_ZPOS);
        var blockBlaster = blockBlastFxPool.SpawnSFX(blockBlastPrefab, position);
        blockBlaster.localScale = Vector3.one ;
        var blastBlockerFXObject = new BlastBlockerFXObject(blockBlaster);
        blastBlockerFXObject.PlaySFX();
        sfxEffectList.Add(blastBlockerFXObject);
    }
    
    public void PlayFruitFX(int type, float x, float y, bool slice = true, bool large = false, bool inBoosterUnlock = false, float z = -2)
    {
        // Fruit and collect effects are particle effects with the fruit type as the material index
        // and fixed targets 1 and 2. Their remaining parameters are not read.
        PlayParticleFX(PARTICLE_FX_TYPE.SHATTERED_GEM, x, y, -10f, type , 1);
    }
    
    public void PlayCollectFX(int type, float x, float y, bool slice = true, bool large = false, bool inBoosterUnlock = false, float z = -2)
    {
        PlayParticleFX(PARTICLE_FX_TYPE.COLLECTED_GEM, x, y, -10f, type , 2);
    }

    public void PlayBombBlastFX(CubeType type, float x, float y, float scale = 1f)
    {
        bombBlastFXPool.CreateSpawnPool("bombBlastFx", SceneManager.inst.currentScene.transform);
        int arraySize = bombBlastFxPrefab.Length;
        // The integer Range excludes its upper bound. With three prefabs the index is 0, 1 or 2,
        // and each index gets its own prefab pool on first use.
        int randomIndex = UnityEngine.Random.Range(0, arraySize);
        bombBlastFXPool.CreatePrefabPool(bombBlastFxPrefab, randomIndex);
        Vector3 position = new Vector3(x, y, streakFxZPos);
        var bombBlast = bombBlastFXPool.SpawnSFX(bombBlastFxPrefab[randomIndex], position);
        bombBlast.localScale = Vector3.one * scale * Main.BOARD_SCALE / 0.9f;
        var bombBlastFXObject = new BombBlastFXObject(bombBlast);
        bombBlastFXObject.PlaySFX();
        sfxEffectList.Add(bombBlastFXObject);
    }

    public void PlayTotalCombinationFX(int totalCombo, float x, float y, float scale = 1f)
    {
        if (totalCombo >= MINIMUN_TOTALCOMBO)
        {
            totalCombinationFxPool.CreateSpawnPool("totalCombinationFx", SceneManager.inst.currentScene.transform);
            totalCombinationFxPool.CreatePrefabPool(TotalCombinationFXPrefab);
            // Screen.width / 2 is integer division before the float divide. For example, a width
            // of 1081 gives 540, which is then divided by APP_SCALE to centre the effect in scaled
            // units.
            Vector3 position = new Vector3(Screen.width / 2 / Main.APP_SCALE , Screen.height / 2 / Main.APP_SCALE , totalComboFxZPos);
            var totalComboFx = totalCombinationFxPool.SpawnSFX(TotalCombinationFXPrefab, position);
            totalComboFx.localScale = Vector3.one * scale * Main.BOARD_SCALE / 0.9f;
            var totalCombination = new TotalCombinationFXObject(totalComboFx, totalCombo);
            totalCombination.PlaySFX();
            sfxEffectList.Add(totalCombination);
        }
    }

    public void PlayThunderEffect(CubeType type, float startX, float startY, float targetX, float targetY, Vector2 startPositionInBoard ,Vector2 targetPositionInBoard)
    {
        streakFxPool.CreateSpawnPool("streakFx", SceneManager.inst.currentScene.transform);
        int directionType = (int)type;
        // The thunder prefab goes into the shared streak pool under the single-prefab key 0, and
        // it is despawned with the streak effects because it is wrapped as a StreakFXObject.
        streakFxPool.CreatePrefabPool(thunderPrefab);
        var lineDirection = PathFindingUtil.GetDirectionsFromPosition(startPositionInBoard, targetPositionInBoard);
        // The angle from the helper is negated. When the path between the two board positions
        // includes a leftward move, 180 minus the angle is used instead, so the bolt points toward
        // the target.
        float angle = -1 * MathUtils.GetAngleBetweenPosition(startPositionInBoard, targetPositionInBoard);
        if (lineDirection.Contains(MoveDirection.Left))
        {
            angle = 180 - MathUtils.GetAngleBetweenPosition(startPositionInBoard, targetPositionInBoard);
        }

        Debug.Log(" Start X:Y : " + startPositionInBoard.x + ":" + startPositionInBoard.y + " Target X:Y " + targetPositionInBoard.x + ":"+ targetPositionInBoard.y + " Angle = " + angle);
        
        var startPosition = new Vector3() {x = startPositionInBoard.x, y = startPositionInBoard.y};
        var distance = MathUtils.GetDistanceBetweenPosition(startPosition , new Vector3() { x = targetPositionInBoard.x , y = targetPositionInBoard.y });
        Vector3 position = new Vector3(startX, startY, streakFxZPos);
        var streak = streakFxPool.SpawnSFX(thunderPrefab, position);
        var streakfxObject = new StreakFXObject(streak);
        streak.Rotate(0,0,angle,Space.Self);
        // Both X and Y are scaled by the board-space distance between start and target, so the
        // prefab grows with that gap. Z is left at 0.
        streak.localScale = new Vector3(distance, distance);

        streakfxObject.SfxType = STREAK_FX_TYPE.THUNDER;
        streakfxObject.PlaySFX();
        sfxEffectList.Add(streakfxObject);
    }
    
    private void DeSpawnIGameSFXObjectInPool(AbstractGameSFXObject fxObject)
    {
        // Dispatches on the lowercased runtime type name. A type not named here is still removed
        // from sfxEffectList by Update, but it is not returned to any pool.
        var type = fxObject.GetType().ToString().ToLowerInvariant();
        switch (type)
        {
            case "streakfxobject":
                streakFxPool.DespawnSFX(fxObject.SFXObject);
                break;
            case "bombblastfxobject":
                bombBlastFXPool.DespawnSFX(fxObject.SFXObject);
                break;
            case "blockerbreakfxobject":
                blockerBreakFxPool.DespawnSFX(fxObject.SFXObject);
                break;
            case "blastblockerfxobject":
                blockBlastFxPool.DespawnSFX(fxObject.SFXObject);
                break;
            case "boosterfxobject":
                // The destroy callback runs before the despawn, while the booster's data and
                // instance are still in place.
                if (boosterFxObjectDestroy != null)
                {
                    boosterFxObjectDestroy(((BoosterFXObject)fxObject).SfxType ,((BoosterFXObject)fxObject).PositionInBoard, ((BoosterFXObject)fxObject).AttachCubeType );
                }
                
                boosterFxPool.DespawnSFX(fxObject.SFXObject);
                break;
            case "bossfxobject":
                bossFxPool.DespawnSFX(fxObject.SFXObject);
                break;
            case "totalcombinationfxobject":
                totalCombinationFxPool.DespawnSFX(fxObject.SFXObject);
                break;
        }
    }
    
    private void CheckMiddleStateOfFXObjectInPool(AbstractGameSFXObject fxObject)
    {
        // Only boosters have a middle state to report. Every other effect type falls through the
        // switch unchanged.
        var type = fxObject.GetType().ToString().ToLowerInvariant();
        switch (type)
        {

            case "boosterfxobject":
                var boosterfx = (BoosterFXObject) fxObject;
                if (boosterMiddleStateFxObject != null && boosterfx.IsReachState2())
                {
                    boosterMiddleStateFxObject(((BoosterFXObject)fxObject).SfxType, ((BoosterFXObject)fxObject).PositionInBoard, ((BoosterFXObject)fxObject).AttachCubeType);
                }
                break;
        }
    }
    
    #region material switching
    /// <summary>
    /// With doSwitch true, each SpriteRenderer and TextMesh child records its current shared
    /// material in an added CaptureMaterial component, then receives the switch material. With
    /// false, the recorded material is restored and the component destroyed, so a false call needs
    /// an earlier true call on the same object.
    /// </summary>
    public  void SwitchMaterial(GameObject go, bool doSwitch)
    {
        var spriteRenderer = go.GetComponentsInChildren<SpriteRenderer>();

        foreach (var renderer in spriteRenderer)
        {
            if (doSwitch)
            {
                var captureMat = renderer.gameObject.AddComponent<CaptureMaterial>();
                captureMat.TempMaterial = renderer.sharedMaterial;
                // Assigning .material gives this renderer its own material instance, while the
                // stored sharedMaterial keeps the original for the restore.
                renderer.material = SpriteSwitchMaterial;
            }
            else
            {
                renderer.material = renderer.GetComponent<CaptureMaterial>().TempMaterial;
                // Destroy is deferred to the end of the frame, so the component is still present
                // until then.
                Destroy(renderer.GetComponent<CaptureMaterial>());
            }
        }

        var textMeshRenderer = go.GetComponentsInChildren<TextMesh>();

        foreach (var text in textMeshRenderer)
        {
            if (doSwitch)
            {
                var captureMat = text.gameObject.AddComponent<CaptureMaterial>();
                captureMat.TempMaterial = text.GetComponent<MeshRenderer>().sharedMaterial;
                // Text meshes store and swap the material on their MeshRenderer, using the font
                // switch material instead of the sprite one.
                text.GetComponent<MeshRenderer>().material = FontSwitchMaterial;
            }
            else
            {
                text.GetComponent<MeshRenderer>().material = text.GetComponent<CaptureMaterial>().TempMaterial;
                Destroy(text.GetComponent<CaptureMaterial>());
            }
        }
    }
    #endregion
}
