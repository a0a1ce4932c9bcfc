/*
 * Runs a tap-to-collect mini game in which pooled cubes spawn at a random x on StartPoint's height
 * and tween down toward FinishPoint over FALLING_TIME. A tapped cube is queued for removal and
 * gets a particle burst, a sound and a bar flash. Each Update first despawns the queued cubes,
 * then handles input, then adds elapsed time and spawns a cube if the interval has passed. The
 * spawn interval starts at 2 s and moves in 0.1 s steps as cubes are collected or missed; misses
 * are reported through the static instance set in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;
using System;
using System.Linq;

public class LoaderGameManager : MonoBehaviour {

    public Transform[] CubePrefab;
    public Transform ExplodeEffect;
    public Transform StartPoint, FinishPoint;
    public Animator barAnim;

    SpawnPool cubePool;
    /// <summary>
    /// Every cube in cubeList is looked up in colliderDict during input, so removing a queued
    /// cube's collider early is only sound because despawnCubeFromList runs before ProcessInput in
    /// Update.
    /// </summary>
    List<MiniGameCube> cubeList;
    List<Transform> destroyCubeList;
    Dictionary<Transform, BoxCollider2D> colliderDict;
    Camera currentCamera;

    const int DECREASE_TIME_AFTER_COLLECT_CUBE = 1;
    const int INCREASE_TIME_AFTER_COLLECT_CUBE = 1;
    const float SPAWN_TIME_MODIFY_STEP = 0.1f;
    const float FALLING_TIME = 1.5f;
    const float MINIMUM_SPAWNTIME = 0.1f;
    const float MAXIMUM_SPAWNTIME = 2f;

    int currentMissCube = 0;
    int currentCollectCube = 0;
    /// <summary>
    /// Seconds between spawns, moved by the difficulty checks toward the 0.1 to 2 s limits.
    /// </summary>
    float currentSpawnTime;
    float totalTimeLapse = 0f;
    public bool DisableInput { get; set; }
    public bool StopGame { get; set; }

    static LoaderGameManager inst = null;

    void Start () {
        // Seeds Unity's random generator from the current time's ticks, truncated to int.
        UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
        currentCollectCube = 0;
        currentSpawnTime = MAXIMUM_SPAWNTIME;
        totalTimeLapse = 0f;
        cubePool = PoolManager.Pools["CubePool"];
        cubeList = new List<MiniGameCube>();
        destroyCubeList = new List<Transform>();
        colliderDict = new Dictionary<Transform, BoxCollider2D>();
        currentCamera = this.GetComponent<Camera>();
        inst = this;
        DisableInput = false;
        StopGame = false;
     }

    public static LoaderGameManager GetInstance()
    {
        return inst;
    }

    void Update ()
    {
        if (StopGame) return;
        despawnCubeFromList();
        ProcessInput();
        float dt = Time.deltaTime;
        totalTimeLapse += dt;
        // A spawn point is computed every frame, but spawnCube only uses it once the interval has
        // passed.
        spawnCube(getRandomSpawnPoint());
    }

    public void CheckForDecreaseDifficulty()
    {
        // The miss counter is not reset here, so from the second miss on each miss adds 0.1 s
        // until the interval reaches 2 s.
        currentMissCube++;
        if (currentSpawnTime >= MAXIMUM_SPAWNTIME) return;
        if (currentMissCube > DECREASE_TIME_AFTER_COLLECT_CUBE)
        {
            currentSpawnTime += SPAWN_TIME_MODIFY_STEP;
            currentCollectCube = 0;
        }
    }

    public void CheckForIncreaseDifficulty()
    {
        // The second collection shrinks the interval by 0.1 s and resets the count, so every two
        // taps speed spawning up, for example from 2.0 to 1.9.
        currentCollectCube++;
        if (currentSpawnTime <= MINIMUM_SPAWNTIME) return;
        if (currentCollectCube > INCREASE_TIME_AFTER_COLLECT_CUBE)
        {
            currentSpawnTime -= SPAWN_TIME_MODIFY_STEP;
            currentCollectCube = 0;
        }
    }

    public bool ProcessInput()
    {
        // Touches are used on devices; in the editor and web player the left mouse button stands
        // in, with finger id 0.
        if (!Application.isEditor && !Application.isWebPlayer)
        {
            foreach (Touch touch in Input.touches)
            {
                // The in-scene popup gets each input first through the scene camera's ray, and if
                // it consumes the input the game ignores it; DisableInput blocks only the game's
                // own handling.
                if (PopupInSceneManager.inst.ProcessInput(touch.phase == TouchPhase.Began, touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary, touch.phase == TouchPhase.Ended, GetRay(touch.position)))
                {
                    return true;
                }
                if (DisableInput) return false;
                if (ProcessInput(touch.phase == TouchPhase.Began, touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary, touch.phase == TouchPhase.Ended, touch.position, touch.fingerId))
                {
                    return true;
                }
            }

            return false;
        }
        else
        {
            if (PopupInSceneManager.inst.ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0), Input.GetMouseButtonUp(0), GetRay(Input.mousePosition)))
            {
                return true;
            }
            if (DisableInput) return false;
            if (ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0), Input.GetMouseButtonUp(0), Input.mousePosition, 0))
            {
                return true;
            }

            return false;
        }
        
    }


    public bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition, int fingerId)
    {
       
        // Only a press is handled, and the first cube whose collider bounds the ray hits is
        // collected, so a tap removes at most one cube.
        if (pressed)
        {
            Ray ray = getRay(inputPosition);
            foreach (MiniGameCube cube in cubeList)
            {
                if (colliderDict[cube.GameObject].bounds.IntersectRay(ray))
                {
                    addDespawnCube(cube.GameObject);
                    playParticleFX(cube.GameObject.position, cube.Type);
                    // The integer Range excludes its maximum, so ids 3042 to 3046 can be chosen.
                    int soundId = UnityEngine.Random.Range(3042, 3047);
                    AudioManager.inst.PlaySound(soundId, 0f);
                    CheckForIncreaseDifficulty();
                    barAnim.SetTrigger("flash");
                    return true;
                }
            }
        }

        return false;
    }

    Ray GetRay(Vector2 inputPosition)
    {
        // Uses the current scene's camera and falls back to a default Ray when no scene is set,
        // while getRay uses this object's own camera for the cube hit tests.
        if(SceneManager.inst.currentScene == null)
        {
            return new Ray();
        }
        return SceneManager.inst.currentScene.GetComponent<Camera>().ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0f));
    }

    public void DestroyCubeByName(string name)
    {
        // Matches by GameObject name and takes the first match; the Contains check keeps a cube
        // from being queued twice.
        MiniGameCube cube = cubeList.Where(c => c.GameObject.name == name).FirstOrDefault();
        if (cube == null) return;
        if (!destroyCubeList.Contains(cube.GameObject))
        {
            destroyCubeList.Add(cube.GameObject);
            colliderDict.Remove(cube.GameObject);
        }
    }

    void playParticleFX(Vector3 position, int materialIndex)
    {
        Transform effect = cubePool.Spawn(ExplodeEffect, position, Quaternion.identity);
        // The effect comes from the same pool, and the cube type serves as the material index, so
        // the burst matches the cube's texture and color.
        effect.localScale = Vector3.one * 0.75f;
        effect.GetComponent<ParticleResize>().SwitchTexture(materialIndex);
        effect.GetComponent<ParticleResize>().SwitchColor(materialIndex, 1);
        effect.GetComponent<ParticleSystem>().Play();
    }

    Ray getRay(Vector2 inputPosition)
    {
        return currentCamera.ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0f));
    }

    void spawnCube(Vector3 position)
    {
        // Elapsed time resets after each spawn, so an interval of 1.5 s yields about one cube
        // every 1.5 s.
        if (totalTimeLapse >= currentSpawnTime)
        {
            int type = getRandomCubeType();
            Transform cube = cubePool.Spawn(CubePrefab[type], position, Quaternion.identity);
            cube.localScale = Vector3.one;

            MiniGameCube miniGameCube = new MiniGameCube();
            miniGameCube.GameObject = cube;
            miniGameCube.Type = type;

            setupMovement(cube);

            cubeList.Add(miniGameCube);
            colliderDict.Add(cube, cube.GetComponent<BoxCollider2D>());
            totalTimeLapse = 0;
        }
    }

    void setupMovement(Transform obj)
    {
        Transition  target = obj.GetComponent<Transition>();
        // The target x shifts by a whole number from -100 to 99, scaled by the cube's world x
        // scale, with y taken from FinishPoint and z fixed at -20.
        Vector3 targetPos = new Vector3(obj.position.x + (UnityEngine.Random.Range(-100, 100) * obj.lossyScale.x), FinishPoint.position.y, -20);
        AnimationDriver.SetupMovingSpriteInGlobalPosition(target, targetPos, FALLING_TIME, Mathf.Lerp);
    }

    int getRandomCubeType()
    {
        int bound = CubePrefab.Count();
        int rand = UnityEngine.Random.Range(0, bound);
        return rand;
    }

    Vector3 getRandomSpawnPoint()
    {
        // The integer overload is used here, giving a whole x from 0 to Screen.width minus 1.
        float rand = UnityEngine.Random.Range(0, Screen.width);
        return new Vector3(rand, StartPoint.position.y);
    }

    void despawnCubeFromList()
    {
        foreach (Transform des in destroyCubeList)
        {
            // Removes the matching cube by reference before despawning it from the pool.
            cubeList.RemoveAll(x => x.GameObject == des);
            // Pooled objects destroyed elsewhere may appear as null; they leave cubeList but are not despawned.
            if (des != null)
            {
                cubePool.Despawn(des);
            }

        }
        // Clearing after the loop avoids changing the list while it is being enumerated.
        destroyCubeList.Clear();
    }

    void addDespawnCube(Transform obj)
    {
        destroyCubeList.Add(obj);
        colliderDict.Remove(obj);
    }

}

/// <summary>
/// Pairs a spawned transform with its prefab index, which also picks the particle texture and
/// color.
/// </summary>
public class MiniGameCube
{
    public Transform GameObject { get; set; }
    public int Type { get; set; }
}
