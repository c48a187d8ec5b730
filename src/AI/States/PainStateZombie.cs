/*
 * When a zombie is hurt by something other than the player, its dash melee collider is set to
 * damage AI as well. This runs after the aggro pain handling has retargeted the zombie.
 */
using Extensions;
using System;
using AI.Agents;
using AI.Behaviours;
using FMOD.Studio;
using FMODUnity;
using DALDELOR.Scripts;
using UnityEngine.Serialization;
using DALDELOR.Scripts.ToolsEngine;

namespace AI.States
{
    [Serializable]
    public class PainStateZombie : PainStateAggro
    {
        protected Behaviours.Zombie Agent => base.Agent as Behaviours.Zombie;

        public override void OnEnter(params object[] args)
        {
            base.OnEnter(args);

            // Every nested check must pass: an attacker exists, it is not the player, the agent is
            // a Zombie and it has a dash melee collider.
            if (Health.LastAttacker != null)
            if (Health.LastAttacker != Player.gameObject)
            if (Agent != null)
            if (Agent.DashMeleeCollider)
            {
                Agent.DashMeleeCollider.EnableAIDamage();
            }
        }
    }
}
