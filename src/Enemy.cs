/*
 * Defines an Actor for enemies that initialises its weapon, records its spawn pose, and reapplies
 * the difficulty rate-of-fire multiplier on start, level load and restart. On death it spawns
 * explosion prefabs, credits a player killer's score, and then either notifies its spawner or, on
 * Nightmare, resurrects itself at the spawn pose after a delay with a dissolve-in effect. Start
 * can also turn the enemy toward the level entrance path once the node map is ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Enemy : Actor {
	[SerializeField]
    private GameObject[] _explosionPrefabs;
    
    [SerializeField]
    private Transform _explosionEffectTransform;
    
    public Weapon weapon;
    private Vector3 _startingPosition;
    private Quaternion _startingRotation;
    
    public EnemySpawner spawnedFrom;
    
    [SerializeField]
    private bool _destroyObjectOnDeath = true;

    public bool usePathToFacePlayer = true;

    [SerializeField]
    private float nightmareRespawnTime = 20f;

    /// <summary>
    /// -1 means no weapon was present at Start, and ResetDifficultyVariables then does nothing.
    /// Scaling always starts from this recorded base, so repeated calls never compound.
    /// </summary>
    private float _startRateOfFire = -1f;
    
    protected override void Start()
    {
        base.Start();
        if(weapon != null) {
            weapon.Init(this, false);
            _startRateOfFire = weapon.rateOfFire;
        }
        _startingPosition = transform.position; // record initial position for respawning
        _startingRotation = transform.rotation;
        
        ResetDifficultyVariables();

        if(usePathToFacePlayer)
            StartCoroutine(FindSuitableRotation());

    }

    /// <summary>
    /// Chooses a spawn facing toward the best visible node on the path to the level entrance,
    /// snapped to the dominant world axis.
    /// </summary>
    IEnumerator FindSuitableRotation()
    {
        yield return null; // wait 2 frames for the AINode map too load
        yield return null;

        if(SingletonBehaviour<LevelManager>.hasInstance && SingletonBehaviour<AINodeMap>.hasInstance)
        {
            AINodePath path = SingletonBehaviour<LevelManager>.instance.pathToLevelEntrance;

            if(path != null)
            {
                AINode startingNode = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(_startingPosition);
                AINode lookNode = path.GetBestVisibleTargetNode(startingNode);
                if(lookNode != null)
                {
                    Vector3 toLookNode = lookNode.position - _startingPosition;
                    toLookNode.y = 0;

                    // keep a look vector fairly axial aligned
                    if(Mathf.Abs(toLookNode.x) > Mathf.Abs(toLookNode.z))
                    {
                        toLookNode.z = 0;
                    } else
                    {
                        toLookNode.x = 0;
                    }

                    // Stored in _startingRotation so restarts and Nightmare resurrections reuse
                    // this facing.
                    _startingRotation = Quaternion.LookRotation(toLookNode.normalized, Vector3.up);

                    transform.rotation = _startingRotation; // need to update this because the level manager teleports players
                }
            }
        }
    }

    /// <summary>
    /// Swaps each non-sprite renderer's material instance to the dissolve shader and ramps
    /// _Dissolve from 0 to 1 at dissolveSpeed per second. Afterwards it restores each material's
    /// original shader.
    /// </summary>
    public static IEnumerator DissolveEnemyIn(GameObject objectRoot)
    {
        Renderer[] renderers = objectRoot.GetComponentsInChildren<Renderer>();
        Dictionary<Material, Shader> materialShaders = new Dictionary<Material, Shader>();
        foreach (Renderer ren in renderers)
        {
            if (ren.GetComponent<Sprite>() == null)
            {
                materialShaders.Add(ren.material, ren.material.shader);
                ren.material.shader = ScriptableObjectSingleton<LevelMetadata>.instance.dissolveShader;
                ren.material.SetTexture("_DissolveTex", ScriptableObjectSingleton<LevelMetadata>.instance.dissolveTexture);
                ren.material.SetFloat("_Dissolve", 0);
            }
        }

        yield return 0; //wait a frame for initialization

        float dissolve = 0;
        // Ends early if the object is destroyed; the collected materials still get their shaders
        // back.
        while (objectRoot != null && dissolve < 1f)
        {
            dissolve += Time.deltaTime * ScriptableObjectSingleton<LevelMetadata>.instance.dissolveSpeed;

            foreach (KeyValuePair<Material, Shader> kvp in materialShaders)
            {
                kvp.Key.SetFloat("_Dissolve", dissolve);
            }

            yield return 0;
        }

        foreach (KeyValuePair<Material, Shader> kvp in materialShaders)
        {
            kvp.Key.shader = kvp.Value;

        }
    }

    private void OnDeath(DeathInfo deathInfo) {
        CreateExplosions();
        if(_destroyObjectOnDeath) {
            // Destruction is deferred by one frame, so the object still exists for the rest of
            // this frame.
            StartCoroutine(CoroutineUtils.OnNextFrame(() => ObjectTracker.TrackedDestroy(gameObject)));
        }
        
        // Only kills by a Player add to the score.
        if(deathInfo.killer is Player && deathInfo.killer as Player != null) {
        	Player playerKiller = (Player)deathInfo.killer;
            if(SingletonBehaviour<ScoreController>.hasInstance) {
                SingletonBehaviour<ScoreController>.instance.ScoreEnemyKill(playerKiller.playerInfo);
            }
        }

        if (spawnedFrom != null)
        {
            spawnedFrom.OnSpawnedEnemyDeath();
        }
        else if (SingletonBehaviour<GameSession>.instance.difficulty == GameSession.Difficulty.Nightmare)
        {
            DebugUtils.Log("Respawning");
            // After nightmareRespawnTime game seconds, the enemy comes back only if it is still
            // dead. OnRestartLevel is sent to the object so its receivers reset themselves, as on
            // a level restart.
            CoroutineUtils.AfterGameSecondsCoroutine(nightmareRespawnTime, () => {
                if (gameObject != null && health != null && health.isDead)
                {
                    health.Resurrect(_startingPosition, _startingRotation, false);
                    gameObject.SetActive(true);
                    gameObject.SendMessage("OnRestartLevel", SendMessageOptions.DontRequireReceiver);
                    StartCoroutine(DissolveEnemyIn(gameObject));
                }
            } );
        }
    }
    
    public void CreateExplosions()
    {
        Vector3 pos;

        if (_explosionEffectTransform != null)
        {
            pos = _explosionEffectTransform.position;
        }
        else
        {
            pos = transform.position + Vector3.up;
        }
        
        foreach(GameObject explosionPrefab in _explosionPrefabs) {
            ObjectTracker.TrackedInstantiate(explosionPrefab, pos, explosionPrefab.transform.rotation);
        }
    }
    
    protected void ResetDifficultyVariables() {
        if(weapon != null && _startRateOfFire != -1f)
        {
            weapon.rateOfFire = _startRateOfFire * GameSession.CurrentDifficultyMultipliers.rangedRateOfFire;
        }
    }
    
    void OnLevelWasLoaded(int level) {
        ResetDifficultyVariables();
    }
    
    void OnRestartLevel() {
        ResetDifficultyVariables();
        transform.position = _startingPosition;
        transform.rotation = _startingRotation;
    }
    
    /// <summary>
    /// Absent components are skipped, so one call works across enemy types that carry different
    /// animation scripts.
    /// </summary>
    private void SetComponentEnabled<T>(bool enabled) where T : MonoBehaviour {
        T component = GetComponent<T>();
        if(component != null) {
            component.enabled = enabled;
        }
    }
    
    public void SetComponentsEnabled(bool enabled) {
        SetComponentEnabled<EnemyAnimation>(enabled);
        SetComponentEnabled<EnemyMovement>(enabled);
        SetComponentEnabled<ActorSound>(enabled);
        SetComponentEnabled<CrawlerAnimation>(enabled);
        SetComponentEnabled<HoverAnimation>(enabled);
        SetComponentEnabled<TankAnimation>(enabled);
        
        if(rigidbody != null) {
            if(enabled) {
                // Wakes or sleeps the rigidbody along with the toggled components, so a disabled
                // enemy's body stops simulating until re-enabled.
                rigidbody.WakeUp();
            } else {
                rigidbody.Sleep();
            }
        }
    }
}
