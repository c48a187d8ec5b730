/*
 * Minimal agent view: current AI state, adjustable moving speed, sound pack and transform.
 */
using Proto;
using UnityEngine;

namespace AI.Agents
{
    public interface IAgent
    {
       PPRHD_AI_State CurrentState { get; }
       float MovingSpeed { get; set; }
       PPRHD_Data_EnemySoundPack SoundPack { get; }
       Transform Transform { get; }
    }
}
