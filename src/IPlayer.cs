/*
 * Defines the player contract that other code depends on: transform, position, health and armor
 * values with observable current amounts, character type, save and load, and aim-target lookup.
 * The nested Serialized class is the save snapshot that Save produces and Load consumes.
 */
using Characters;
using System;
using UniRx;
using UnityEngine;

public interface IPlayer
{
    /// <summary>
    /// Plain serializable data: crouch state, zone flag, position, and a two-axis rotation.
    /// </summary>
    [Serializable]
    public class Serialized
    {
        public bool IsInStrangeZone;
        public bool IsCrouching;
        public Vector3 Position;
        public Vector2 Rotation;
    }

    public Transform Transform { get; }
    public Vector3 Position { get; set; }
    public Vector3 BottomPosition { get; }
    public PPRHD_Player_Health Health { get; }

    public UniRx.IReadOnlyReactiveProperty<float> HealthAmount { get; }
    public float HealthAmountMax { get; }

    public UniRx.IReadOnlyReactiveProperty<float> Armor { get; }
    public float ArmorAmountMax { get; }

    public CharacterType CharacterType { get; }

    public Serialized Save();
    public void Load(Serialized serialized);
    public void LoadHealthAndArmor();

    public void SetInitialPosition(Vector3 position);

    /// <summary>
    /// Follows the Try pattern: the bool result says whether the out values hold a target.
    /// </summary>
    public bool TryGetAimingTarget(out Component target, out Vector3 targetPosition);
}
