/*
 * Declares the contract for an AI agent: access to its health, sensor, boss stages, animator,
 * armor, weak points, path controller, rigidbody and sound pack, plus state-machine control
 * through RunState, RunDefaultState and EndCurrentState. States are looked up by type and an
 * optional string tag through GetState, and CurrentState exposes the active one.
 */
using System.Collections.Generic;
using AI.PathFinding;
using UnityEngine;

namespace AI.Agents
{
    public interface IAgent
    {
        string SaveId { get; }
        PPRHD_AI_Health Health { get; }
        MELDEVO_AI_Sensor Sensor { get; }
        PPRHD_BossStages BossStages { get; }
        Animator Animator { get; }
        Gameplay.Armor Armor { get; }
        List<WeakPoint> WeakPoints { get; }
        IPathController PathController { get; }
        Transform Transform { get; }
        Transform CenterTransform { get; }
        Vector3 CenterPosition { get; }
        GameObject GameObject { get; }
        Quaternion Rotation { get; set; }
        Vector3 Position { get; set; }
        Rigidbody Rigidbody { get; }
        PPRHD_AI_State CurrentState { get; }
        PPRHD_Data_EnemySoundPack SoundPack { get; }
        Sigtrap.Relays.Relay<GameObject> OnSomethingWasTargeted { get; }

        AIState RunDefaultState();
        /// <summary>
        /// The tag defaults to an empty string and args is a params array, so callers may pass
        /// extra state arguments inline or none at all.
        /// </summary>
        AIState RunState(PPRHD_AI_State state, string tag = "", params object[] args);
        void EndCurrentState();
        AIState CheckSpawnState(PPRHD_AI_Spawner.PPRHD_AI_SpawnState spawnState);
        Vector3 GetPredictedCenterPosition(float duration);
        T GetState<T>(string tag = "") where T : AIState;

        float Height { get; }
        bool IsGrounded { get; }
        bool IsMeLastBossPublic { get; }
        List<AIState> AllStates { get; }
        float MovingSpeed { get; set; }
        Difficulties.EnemyModifiers Modifiers { get; }
        /// <summary>
        /// IsDebugging is write-only: implementers receive the value but expose no getter.
        /// </summary>
        bool IsDebugging { set; }
        PPRHD_EnemyType EnemyType { get; set; }
        int Tier { get; }
        void ApplyTier(Proto.Tier tier);
        void SilentKill();
    }
}
