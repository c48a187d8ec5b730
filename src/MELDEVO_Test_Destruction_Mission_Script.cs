/*
 * Test mission script with keyboard shortcuts. After the base Start, it caches the
 * FlowScriptController on the same object. In Update, O spawns one chasing Zombie and P one
 * chasing Shooter at each spawn point of Zombie1, and N sends CustomEventFlow to the flow script.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using UnityEngine;
using UnityEngine.AI;

public class MELDEVO_Test_Destruction_Mission_Script : TalriRia_base
{
    public PPRHD_Wave Zombie1;

    private FlowScriptController _scriptController;

    protected override void Start()
    {
        base.Start();

        // Cached only after base.Start has run OnLevelStart, so an OnLevelStart override would
        // still find it null.
        _scriptController = GetComponent<FlowScriptController>();
    }

    protected override void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.O))
        {
            foreach (var spawnPoint in Zombie1.SpawnPoints)
            {
                // O spawns one chasing Zombie at each spawn point of Zombie1. Each point needs a
                // MELDEVO_AI_Spawner.
                var list = LS_SpawnerAI_SpawnEnemiesAndAttackPlayer(spawnPoint.transform.GetComponent<PPRHD_AI_Spawner>(), PPRHD_EnemyType.Zombie, 1);
            }
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            foreach (var spawnPoint in Zombie1.SpawnPoints)
            {
                // Same as the O key but with Shooter; each call also attaches a death counter with
                // no callback.
                var list = LS_SpawnerAI_SpawnEnemiesAndAttackPlayer(spawnPoint.transform.GetComponent<PPRHD_AI_Spawner>(), PPRHD_EnemyType.Shooter, 1);
            }
        }
        
        if (Input.GetKeyDown(KeyCode.N))
        {
            // Throws a NullReferenceException if the object has no FlowScriptController.
            _scriptController.SendEvent("CustomEventFlow");
        }
    }
}
