/*
 * Runs inspector-configured level actions: each MELDEVO_Action first collects the GameObjects
 * whose entity tag equals Target, then acts according to its type, and MELDEVO_Action_List runs a
 * list of them in order. DoAction has cases only for spawning enemies, playing or stopping music,
 * and showing subtitles; any other type does nothing there. Spawning passes the spawn, patrol and
 * chase fields unchanged to the PPRHD_AI_Spawner on each found object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using static MELDEVO_Action;

//Action

[Serializable]
public class MELDEVO_Action
{
    #region ActionTypes

    /// <summary>
    /// Set number for each action
    /// </summary>
    public enum MELDEVO_Action_Type
    {
        /// <summary>
        /// Unity serializes this field as its integer, so changing a number here changes which
        /// action every saved entry runs.
        /// </summary>
        SpawnPointSpawnEnemy = 0,
        DoorOpenDoor = 1,
        DoorCloseDoor = 2,
        PickupSpawnerSpawnPickup = 3,
        SpawnPointAggroSpawnedEnemy = 4,
        MovePlatformUp = 5,
        MovePlatformDown = 6,
        DestroyDestrObject = 7,
        MUSIC_play = 8,
        MUSIC_stop = 9,
        MUSIC_set_action_param = 10,
        ShakeCamExplosion = 11,
        ShowSubs = 12,
        HitHealth = 13,
        UnlockUsableButton = 14,
        TriggerVictory = 100001,
    }

    #endregion

    [Header("Basic")]
    public MELDEVO_Action_Type MELDEVO_Action_;

    /// <summary>
    /// Matched exactly against MELDEVO_EntityTag to find target objects.
    /// </summary>
    public string Target;
    public bool DoOnce;
    public float Delay;

    //SpawnPointSpawnEnemy
    [Header("SpawnPointSpawnEnemy")]
    public PPRHD_EnemyType EnemyToSpawn = PPRHD_EnemyType.Empty;

    /// <summary>
    /// Passed as the amount to each found spawner, so three spawners with a value of 2 spawn six
    /// enemies in total.
    /// </summary>
    public int EnemyAmountToSpawn = 1;

    //SpawnState
    [Header("SpawnState")]
    public bool StandStillForever;
    public PPRHD_AI_Spawner.PPRHD_AI_SpawnState SpawnState;

    //Patrol
    [Header("Patrol")]
    public List<Transform> PatrolPoints;
    public float PatrolWaitAtPointTime = .1f;

    //Chase
    [Header("Chase")]
    public bool ChasePlayerWhenSpawned;
    /// <summary>
    /// Used as the chase target only while ChasePlayerWhenSpawned is false; otherwise the player's
    /// transform replaces it.
    /// </summary>
    public Transform ChaseTarget;
	
	/// <summary>
	/// Passed to GameMusic.Play only for MUSIC_play.
	/// </summary>
	public Music meldevo_music;
    public float meldevo_music_action;


    /// <summary>
    /// Text handed to DrawMessageGameplay for the ShowSubs action.
    /// </summary>
    public string subs_to_show;
    public float  damage_amount;

    #region Methods

    public void DoAction()
    {
        // The tag lookup runs before the switch, so every action, music included, scans the scene
        // once per call.
        var entityGameObjects = FindEntityGameObjects();

        switch (MELDEVO_Action_)
        {
            case MELDEVO_Action_Type.SpawnPointSpawnEnemy:
                SpawnPointSpawnEnemyAction(entityGameObjects);
                break;
            case MELDEVO_Action_Type.MUSIC_play:
				GameMusic.Instance.Play(meldevo_music);
                break;
            case MELDEVO_Action_Type.MUSIC_stop:
				GameMusic.Instance.Stop();
                break;
            case MELDEVO_Action_Type.ShowSubs:
                DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance
                    .DrawMessageGameplay(subs_to_show, false, true);
                break;
        }
    }

    /// <summary>
    /// Found all MonoBehaviours in level, and then check it they are MELDEVO_Entity with proper tag
    /// </summary>
    public List<GameObject> FindEntityGameObjects()
    {
        // FindObjectsOfType returns only active objects by default, so disabled entities are never
        // matched, and the string comparison is exact and case-sensitive.
        var list = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<PPRHD_Entity>().ToList();
        list.RemoveAll(x => x.MELDEVO_EntityTag != Target);

        var returnList = new List<GameObject>();

        foreach (var e in list)
        {
            // One entry is added per matching component, so a GameObject carrying two tagged
            // components appears twice and is acted on twice.
            var mono = e as MonoBehaviour;
            if (mono != null)
                returnList.Add(mono.gameObject);
        }

        return returnList;
    }

    #endregion

    #region Actions

    private void SpawnPointSpawnEnemyAction(List<GameObject> entityGameObjects)
    {
        //get chaseTarget - target OR player
        var chaseTarget = ChaseTarget;
        // The player overrides any ChaseTarget set in the inspector.
        if (ChasePlayerWhenSpawned)
        {
            chaseTarget = Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject.transform;
        }

        foreach (var gameObject in entityGameObjects)
        {
            // Found objects without a spawner are skipped without error.
            if (gameObject.GetComponent<PPRHD_AI_Spawner>())
            {
                // The 0 fills the wander-radius parameter, so enemies spawned through this action
                // never wander.
                gameObject.GetComponent<PPRHD_AI_Spawner>().SpawnEnemies(
                    EnemyToSpawn,
                    EnemyAmountToSpawn,
                    StandStillForever,
                    SpawnState,
                    0,
                    PatrolPoints,
                    PatrolWaitAtPointTime,
                    chaseTarget);
            }
        }
    }

    #endregion
}

[Serializable]
public class MELDEVO_Action_List
{
    public List<MELDEVO_Action> Actions;

    /// <summary>
    /// Actions run in list order in the same frame; a null Actions list throws a
    /// NullReferenceException.
    /// </summary>
    public void RunActions()
    {
        foreach (var a in Actions)
        {
            a.DoAction();
        }
    }
}
