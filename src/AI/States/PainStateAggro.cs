using Extensions;
using System;
using AI.Agents;
using AI.Behaviours;
using FMOD.Studio;
using FMODUnity;
using DALDELOR.Scripts;
using UnityEngine;
using UnityEngine.Serialization;
using DALDELOR.Scripts.ToolsEngine;

namespace AI.States
{
    [Serializable]
    public class PainStateAggro : PainState
    {
        protected AggroEnemy Agent => base.Agent as AggroEnemy;

        public override void OnEnter(params object[] args)
        {
            // Agents that ignore everything skip pain entirely, including the base reaction.
            if (Agent.Sensor.IgnoreEverything)
            {
                return;
            }
            base.OnEnter(args);

            // The agent turns on whoever hit it, unless it hit itself.
            if (Health.LastAttacker != null)
            if (Health.LastAttacker != GameObject)
            {
                Agent.TargetTransform = Health.LastAttacker.transform;
                // When the attacker is another AI, the sensor's obstacle mask is replaced with
                // Default and MELDEVO_Dynamic for the rest of its life.
                if (Agent.TargetTransform.GetComponentInChildren<PPRHD_AI_Health>())
                {
                    Sensor.obstaclesLayer = LayerMask.GetMask("Default", "MELDEVO_Dynamic");
                }
            }
        }
    }
}
