/*
 * Zombie version of the chase that adds the agent's engage sound. The sound starts after the base
 * entry, follows the agent's position every update and fades out after the base exit.
 */
using System;
using AI.Agents;
using AI.Behaviours;
using FMODUnity;
using UnityEngine;
using Random = UnityEngine.Random;
using DALDELOR.Scripts.ToolsEngine;
using Extensions;

namespace AI.States
{
    [Serializable]
    public class ChaseStateZombie : ChaseState

    {
        /// <summary>
        /// Casts the agent to Zombie, which gives null for any agent that is not a Zombie.
        /// </summary>
        private AI.Behaviours.Zombie Agent => base.Agent as Behaviours.Zombie;

        public override void OnEnter(params object[] args)
        {
            base.OnEnter(args);
            Agent.EngageSoundInstance.start();
        }

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            Agent.EngageSoundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(Position));
        }

        public override void OnExit()
        {
            base.OnExit();
            Agent.EngageSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

    }
}
