/*
 * Flow node that connects a graph to the boss health bar in PPRHD_UI. Entering InitHealthNode
 * clears earlier listeners, subscribes to the bar's died and damaged events, initialises the bar
 * with the boss name and health list, and then fires Inited. Each damage event fires bossDamaged,
 * and the first time the bar drops to 75, 50 or 25 percent it also fires the matching threshold
 * output. bossHp exposes the current percentage.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using DALDELOR.Scripts.ToolsEngine;
using ParadoxNotion.Design;
using System.Collections.Generic;
using UnityEngine;

public class PPRHD_Node_BossHealth : FlowControlNode
{
    /// <summary>
    /// Each threshold fires at most once per InitHealthNode entry, and the flags are reset there.
    /// </summary>
    private bool _fired75;
    private bool _fired50;
    private bool _fired25;

    /// <summary>
    /// Returns 0 when the UI, the bar or its maximum is not ready; otherwise it returns value over
    /// maximum on a 0–100 scale. For example, 300 of 400 gives 75.
    /// </summary>
    private float GetBossHpPercent()
    {
        var ui = Singleton<PPRHD_UI>.Instance;
        if (ui == null) return 0;
        if (ui.bossHealth == null) return 0;
        if (!ui.bossHealth.IsInited) return 0;
        if (ui.bossHealth.bar == null) return 0;

        var bar = ui.bossHealth.bar;
        if (bar.maxValue <= 0f) return 0;

        return (bar.value / bar.maxValue) * 100f;
    }

    protected override void RegisterPorts()
    {
        var pprhHealth = AddValueInput<List<PPRHD_Health_Base>>("pprhHealths", "pprhHealths");
        var BossName = AddValueInput<string>("bossName", "bossName");
        var OnInit = AddFlowOutput("inited", "Inited");
        var bossDied = AddFlowOutput("bossDied", "bossDied");
        var bossDamaged = AddFlowOutput("bossDamaged", "bossDamaged");

        var bossHp75 = AddFlowOutput("bossHp75", "bossHp75");
        var bossHp50 = AddFlowOutput("bossHp50", "bossHp50");
        var bossHp25 = AddFlowOutput("bossHp25", "bossHp25");

        AddValueOutput("bossHp", "bossHp", () => GetBossHpPercent());
        // Reads the first entry of the health list, so the list must not be empty. The cast yields
        // null if that entry is not a PPRHD_AI_Health.
        AddValueOutput("bossHealthComp", "bossHealthComp", () => pprhHealth.value[0] as PPRHD_AI_Health);

        AddFlowInput("InitHealthNode", f =>
        {
            _fired75 = _fired50 = _fired25 = false;

            var ui = Singleton<PPRHD_UI>.Instance;
            // Clearing the died and damaged events before subscribing keeps a repeated init from
            // leaving handlers from the previous run.
            ui.bossHealth.bossDied.RemoveAll(true, true);
            ui.bossHealth.bossDamaged.RemoveAll(true, true);

            ui.bossHealth.bossDied.AddOnce(() => { bossDied.Call(f); });

            ui.bossHealth.bossDamaged.AddListener(() =>
            {
                bossDamaged.Call(f);

                var hpPercent = GetBossHpPercent();

                // The checks run in order within one damage event, so a hit from 80 to 20 percent
                // fires bossHp75, bossHp50 and bossHp25 together.
                if (!_fired75 && hpPercent <= 75f) { _fired75 = true; bossHp75.Call(f); }
                if (!_fired50 && hpPercent <= 50f) { _fired50 = true; bossHp50.Call(f); }
                if (!_fired25 && hpPercent <= 25f) { _fired25 = true; bossHp25.Call(f); }
            });

            ui.bossHealth.InitBossHealth(BossName.value, pprhHealth.value);
            OnInit.Call(f);
        });
    }
}
