/*
 * Maps the boss's health percentage to a stage index and dispatches OnBossStageStarted whenever
 * that index changes. Enabling subscribes to the health component's damage event and checks once
 * immediately. Disabling unsubscribes, which is how DisableBossStageLogic stops further stage
 * changes.
 */
using System;
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using Sigtrap.Relays;
using GarleRix.Scripting; // optional: SLevelScriptAttribute
using UnityEngine;

public class PPRHD_BossStages : MonoBehaviour
{
   

    [Header("Stages (first match wins)")]
    [Tooltip("Recommend ordering from highest HP% to lowest HP%. Ranges are inclusive.")]
    public List<BossStage> bossStages = new List<BossStage>
    {
        new BossStage { percent = new Vector2(70f, 100f) },
        new BossStage { percent = new Vector2(40f, 70f) },
        new BossStage { percent = new Vector2(0f, 40f) },
    };

    [Header("Refs")]
    [SerializeField] private PPRHD_Health_Base health;

    // Fired when the active stage changes. Payload: stage index (0..n-1).
    [Header("Events")]
    [SLevelScript("On Boss Stage Started", Category = "Boss")]
    public Relay<int> OnBossStageStarted = new Relay<int>();

    /// <summary>
    /// Because no stage has index -1, the first check that finds a matching stage always dispatches
    /// it.
    /// </summary>
    private int _currentBossStage = -1;     // force initial sync
    public int CurrentBossStage => _currentBossStage;

    public void DisableBossStageLogic()
    {
        this.enabled = false;
    }

    void Awake()
    {
        if (!health)
            health = GetComponent<PPRHD_Health_Base>();
    }

    void OnEnable()
    {
        health.OnDamagedUnityEvent.AddListener(RecalcAndMaybeSwitch);
        RecalcAndMaybeSwitch(); 
    }

    void OnDisable()
    {
        health.OnDamagedUnityEvent.RemoveListener(RecalcAndMaybeSwitch);
    }

    private void RecalcAndMaybeSwitch()
    {
        // if dead - do nothing
        if (health.HealthAmount <= 0f) return;

        // A percentage outside every range yields -1, which is also dispatched when it differs
        // from the current stage.
        float hpPercent = health.HealthPercent;
        int targetIndex = FindStage(hpPercent);

        // Interrupt/transition: we're changing states that's it
        if (targetIndex != _currentBossStage)
        {
            _currentBossStage = targetIndex;

            // call event, stage index = 0..n-1
            OnBossStageStarted?.Dispatch(_currentBossStage);
        }
    }

    /// <summary>
    /// Returns the first stage whose range holds the percentage, so on a shared boundary the
    /// earlier entry wins. With the defaults, 70 falls in stage 0 and 40 in stage 1.
    /// </summary>
    private int FindStage(float hpPercent)
    {
        for (int i = 0; i < bossStages.Count; i++)
        {
            var s = bossStages[i];
            // Inclusive both ends
            if (hpPercent >= s.percent.x && hpPercent <= s.percent.y)
                return i;
        }
        // not found -> return -1
        return -1;
    }

    [Serializable]
    public struct BossStage
    {
        public Vector2 percent; // x = min%, y = max%
       
    }
}
