/*
 * Base MonoBehaviour for level scripts, offering LS_ helpers that wrap spawners, doors, triggers,
 * UI messages, shakes, timers and staged activation. Start calls OnLevelStart, so a subclass that
 * overrides Start must call base.Start to keep that call. Spawn helpers return the spawned agents
 * and can hook a MELDEVO_Counter onto their OnDied relays to report when a set number have died.
 * Timed helpers use UnityTimer, coroutines on this component, or a new GameObject carrying a
 * PPRHD_ActionSequencer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using Sigtrap.Relays;
using UnityEngine;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;
using Random = UnityEngine.Random;

/// <summary>
/// This object serves as a connection between Relays in level and C#.
/// player - here is player locomotion
/// all functions here marked LS_, they stand for level script
/// </summary>
public class TalriRia_base : MonoBehaviour
{
    /// <summary>
    /// Looked up through the singleton on every access and never cached.
    /// </summary>
    protected PPRHD_player_locomotion_rb player => Singleton<PPRHD_player_locomotion_rb>.Instance;

    protected virtual void Start() { OnLevelStart(); }
    protected virtual void Update() { }

    protected virtual void OnLevelStart() { }


    /// <summary>
    /// DoOnce uses AddOnce so the callback runs on the first entry only; a null onEnter registers
    /// nothing.
    /// </summary>
    protected void LS_OnPlayerEnterTrigger(MELDEVO_Trigger trigger, bool DoOnce, Action onEnter)
    {
        if (DoOnce)
        {
            if (onEnter != null)
                trigger.OnEnterRelay.AddOnce(onEnter);
        }
        else
        {
            if (onEnter != null)
                trigger.OnEnterRelay.AddListener(onEnter);
        }
    }

    #region Spawners AI

    /// <summary>
    /// Passes every argument unchanged to the spawner and returns its agent list.
    /// </summary>
    protected List<IAgent> LS_SpawnerAI_SpawnEnemies(
        PPRHD_AI_Spawner spawner,
        PPRHD_EnemyType enemyType,
        int amount,
        bool standStillForever,
        PPRHD_AI_Spawner.PPRHD_AI_SpawnState spawnState,
        float wanderAroundRadius,
        List<Transform> patrolPoints,
        float patrolWaitAtPointTime,
        Transform chaseTarget)
    {
        return spawner.SpawnEnemies(
            enemyType,
            amount,
            standStillForever,
            spawnState,
            wanderAroundRadius,
            patrolPoints,
            patrolWaitAtPointTime,
            chaseTarget);
    }

    protected List<IAgent> LS_SpawnerAI_SpawnEnemiesAndAttackPlayer(
        PPRHD_AI_Spawner spawner,
        PPRHD_EnemyType enemyType,
        int amount,
        Action allSpawnedEnemiesAreDead = null)
    {
        // Spawns in Chase mode at the player, with no standing still, no wander radius and no
        // patrol points.
        var list = spawner.SpawnEnemies(
            enemyType,
            amount,
            false,
            PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Chase,
            0,
            null,
            0,
            player.transform);

        //Check deaths
        LS_CountDeathsAI(list, list.Count, allSpawnedEnemiesAreDead);

        return list;
    }

    /// <summary>
    /// countTo = -1, check all in list
    /// </summary>
    public void LS_CountDeaths(List<PPRHD_Health_Base> LS_HealthBasesToCountDeaths, int CountTo, Action OnCount)
    {
        // One counter is shared by all the OnDied closures, and none of the listeners is ever
        // removed.
        var counter = new MELDEVO_Counter();
        counter.OnCount.AddListener(OnCount);

        // CountTo 2 over five healths fires on the second death only. A health listed twice adds
        // two listeners, so its one death counts twice.
        if (CountTo != -1)
            counter.countTo = CountTo;
        else
            counter.countTo = LS_HealthBasesToCountDeaths.Count;

        foreach (var h in LS_HealthBasesToCountDeaths)
        {
            h.OnDied.AddListener((PPRHD_Damage damage) => { counter.Count(); });
        }
    }

    public void LS_CountDeathsAI(List<IAgent> LS_AIsToCountDeaths, int CountTo, Action OnCountReached)
    {
        // The cast throws an InvalidCastException if an agent's Health is not a PPRHD_Health_Base.
        var healths = LS_AIsToCountDeaths.Select(ai => (PPRHD_Health_Base)ai.Health).ToList();

        LS_CountDeaths(healths, CountTo, OnCountReached);
    }

    /// <summary>
    /// Find all entities with tag
    /// </summary>
    protected List<T> LS_FindEntityMELDEVOObjects<T>(string TargetTag)
    {
        //filter
        var list = FindObjectsOfType<MonoBehaviour>().OfType<PPRHD_Entity>().ToList();
        // Tags are compared exactly, as in MELDEVO_Action, and only active objects are found.
        list.RemoveAll(x => x.MELDEVO_EntityTag != TargetTag);

        var returnList = new List<T>();

        foreach (var e in list)
        {
            var mono = e as MonoBehaviour;
            if (mono != null)
                returnList.Add(mono.GetComponent<T>());
        }

        return returnList;
    }

    #endregion
    #region Doors

    public void LS_DoorOpen(PPRHD_Door door, Action OnFinished = null)
    {
        door.DoorOpen(true, true);

        if (OnFinished != null)
        {
            // The listener stays registered, so OnFinished also runs on every later opening of
            // this door.
            door.OnDoorOpened.AddListener(OnFinished);
        }
    }

    public void LS_DoorClose(PPRHD_Door door, bool lockIt, Action OnFinished = null)
    {
        door.DoorOpen(false, true);
        // Closing with lockIt false sets Usable to true, which also makes a door that was unusable
        // usable again.
        door.Usable = !lockIt;

        if (OnFinished != null)
        {
            door.OnDoorClosed.AddListener(OnFinished);
        }
    }

    #endregion

    #region PPRHD_Game

    public void LS_TriggerVictory()
    {
        // The win screen appears one second after the call.
        UnityTimer.Timer.Register(1f,
            () =>
            {
                ToolsEngine.Singleton<PPRHD_UI>.Instance.ShowScreen_YouWin();
            });
    }

    #endregion

    #region UI

    public void LS_PrintUIMessage(string text, bool shake = false, float time = 0)
    {
        ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory(text, shake, time);
    }

    #endregion

    #region FX

    public void LS_Shake()
    {
        // Always a medium shake with the fixed argument 1.
        ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1);
    }

    #endregion

    #region Wrappers for assets unity can't use

    public UnityTimer.Timer LS_Delay(float time, Action action = null)
    {
        // Returns the timer handle from Register.
        return UnityTimer.Timer.Register(time, action);
    }

    /// <summary>
    /// Activate objects one by one, random amount of time between each other
    /// </summary>
    /// <param name="activate">True - activating, False - deactivating</param>
    /// <param name="objectsToActivate">Input target list</param>
    /// <param name="activationEvent">Called whenever 1 object activated or deactivated</param>
    /// <param name="sequenceCompleteEvent">Called when all object are activated</param>
    public void LS_ActivateObjectsOneByOneWithDelay(
        bool activate,
        List<GameObject> objectsToActivate,
        float minDelay,
        float maxDelay,
        Relay activationEvent = null,
        Relay sequenceCompleteEvent = null)
    {
        //deactivate everything first
        if (activate)
        {
            // Only when activating are all the objects switched off first, so they then appear one
            // at a time.
            foreach (var o in objectsToActivate)
            {
                o.SetActive(false);
            }
        }

        // The coroutine runs on this component, so disabling or destroying this object stops the
        // sequence partway.
        StartCoroutine(ActivateObjectsWithDelay(activate, objectsToActivate, minDelay, maxDelay, activationEvent, sequenceCompleteEvent));
    }

    private IEnumerator ActivateObjectsWithDelay(
        bool activate,
        List<GameObject> objectsToActivate,
        float minDelay,
        float maxDelay,
        Relay activationEvent = null,
        Relay sequenceCompleteEvent = null)
    {
        foreach (var o in objectsToActivate)
        {
            o.SetActive(activate);

            activationEvent?.Dispatch();

            // The wait also follows the last object: three objects with delays of 0.5 to 1 s
            // complete after 1.5 to 3 s.
            yield return new WaitForSeconds(UnityEngine.Random.Range(minDelay, maxDelay));
        }

        sequenceCompleteEvent?.Dispatch();
    }

    public PPRHD_ActionSequencer LS_DoActionsWithDelay(int numberOfActions, float minDelay, float maxDelay, Relay<int> actionEvent = null,
            Relay sequenceCompleteEvent = null)
    {
        //Create sequence
        GameObject newObject = new GameObject();
        // Each call creates a new GameObject, and this code never destroys it.
        var newSequence = newObject.AddComponent<PPRHD_ActionSequencer>();

        //do actions
        newSequence.DoActionsWithDelay(numberOfActions, minDelay, maxDelay, actionEvent, sequenceCompleteEvent);

        return newSequence;
    }

    #endregion
}
