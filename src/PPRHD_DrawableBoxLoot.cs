/*
 * Holds one kind of box loot as an asset: the decal materials shown on a drawn box, the weight
 * used in the weighted roll, and what spawns when the box breaks. SpawnLoot repeats a spawn pass
 * amountMp times at jittered points, each pass creating an optional pickup, every listed prefab
 * and an optional enemy. Pickups and prefabs with a rigidbody are thrown upward within a cone, and
 * spawned enemies are flagged as ambushers and can be knocked into a fall with a pop of speed.
 */
using System.Collections.Generic;
using AI.Agents;
using FMODUnity;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "PPRHD_DrawableBoxLoot_", menuName = "DALDELOR/Data/PPRHD_DrawableBoxLoot", order = 1)]
public class PPRHD_DrawableBoxLoot : ScriptableObject
{
    public Material textMaterial;
    public Material iconMaterial;
    public PPRHD_ItemPickupType PprhdPickupType;
    /// <summary>
    /// Relative chance in the weighted loot roll; a value of 0 keeps this loot from being picked
    /// there.
    /// </summary>
    public float spawnWeight = 1f;
    [Tooltip("Враг вылетает из коробки сбитым в fall state и встаёт как после падения")]
    public bool enemySpawnsFallen;
    [Tooltip("Скорость вылета сбитого врага: x в сторону, y вверх")]
    public Vector2 enemyFallPopSpeed = new(2f, 5f);
    public List<GameObject> lootObjects = new();
    public PPRHD_EnemyType PprhdEnemyType = PPRHD_EnemyType.Empty;
    /// <summary>
    /// Number of spawn passes. With 2 passes and two lootObjects, breaking the box gives four
    /// prefab instances plus two pickups and two enemies if those types are set.
    /// </summary>
    public int amountMp = 2;

    [Header("Loot Explosion Tuning")]
    [Tooltip("Random horizontal offset applied at spawn so objects don't overlap.")]
    public float spawnSpreadRadius = 0.2f;

    [Tooltip("How wide the cone is, in degrees, for the explosion direction.")] [Range(0f, 89f)]
    public float explosionConeAngle = 35f;

    [Tooltip("Impulse strength range.")] public Vector2 explosionImpulse = new(4f, 8f);
    [Tooltip("Extra upward bias added to the explosion direction.")] float upwardBias = 1f;
    [Tooltip("Random torque applied for spin.")] public float torqueImpulse = 2f;

    [FMODUnity.EventRef] public string FSound;

    public void SpawnLoot(Vector3 spawnPos, Quaternion rotation, DiContainer diContainer)
    {
        for (var i = 0; i < amountMp; i++)
        {
            // Only X and Z are jittered, so every item starts at the same height.
            var randomSpawnPos = spawnPos + new Vector3(
                Random.Range(-spawnSpreadRadius, spawnSpreadRadius),
                0f,
                Random.Range(-spawnSpreadRadius, spawnSpreadRadius)
            );

            if (PprhdPickupType != PPRHD_ItemPickupType.Empty)
            {
                var pickup = PPRHD_Game.Instance.SpawnPickup(PprhdPickupType, randomSpawnPos);
                if (pickup)
                {
                    pickup.EnableRB();
                    var rb = pickup.GetComponent<Rigidbody>();
                    if (rb) ApplyExplosionImpulse(rb, randomSpawnPos);
                }
            }

            if (lootObjects.Count > 0)
            {
                foreach (var lootObject in lootObjects)
                {
                    var lootInstance = diContainer.InstantiatePrefab(lootObject, randomSpawnPos, rotation, null);
                    var rb = lootInstance.GetComponent<Rigidbody>();
                    if (rb) ApplyExplosionImpulse(rb, randomSpawnPos);
                }
            }

            if (PprhdEnemyType != PPRHD_EnemyType.Empty)
            {
                // The enemy manager is resolved from the container given by the caller.
                var enemy = diContainer.Resolve<PPRHD_EnemyManager>().SpawnEnemy(PprhdEnemyType, randomSpawnPos, rotation);
                if (enemy != null)
                {
                    enemy.Sensor.IsAmbush = true;
                    if (enemySpawnsFallen)
                        KnockDown(enemy);
                }
            }
        }

        // One spark burst at the unjittered position, after all passes.
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Sparks, spawnPos);
    }

    void KnockDown(IAgent enemy)
    {
        // The fall state is entered before the pop; kinematic bodies or enemies without a
        // rigidbody stay in place.
        enemy.RunState(PPRHD_AI_State.Fall);
        var rb = enemy.Rigidbody;
        if (rb == null || rb.isKinematic) return;
        // Planar speed x goes in a random horizontal heading and y goes straight up; for example
        // (2, 5) sends the enemy 2 units/s sideways and 5 up.
        Vector2 planarJump = Random.insideUnitCircle.normalized * enemyFallPopSpeed.x;
        rb.AddForce(new Vector3(planarJump.x, enemyFallPopSpeed.y, planarJump.y), ForceMode.VelocityChange);
        rb.AddTorque(Random.insideUnitSphere * torqueImpulse, ForceMode.Impulse);
    }

    void ApplyExplosionImpulse(Rigidbody rb, Vector3 origin)
    {
        // Random direction around the vertical axis, slightly biased upward.
        Vector3 dir = Random.insideUnitSphere;
        dir.y = Mathf.Abs(dir.y) + upwardBias;
        dir.Normalize();

        // Constrain to a cone so objects stay together-ish near the spawn point.
        float angleOffset = Random.Range(0f, explosionConeAngle);
        Vector3 perpendicular = Vector3.Cross(Vector3.up, dir);
        if (perpendicular.sqrMagnitude < 0.0001f) perpendicular = Vector3.right;
        // The final direction is straight up tilted by angleOffset toward the random heading in
        // dir. With a cone of 35 and an offset of 20, the throw leans 20 degrees off vertical. If
        // dir is near vertical, the cross product vanishes and the X axis is used instead.
        dir = Quaternion.AngleAxis(angleOffset, perpendicular.normalized) * Vector3.up;

        float strength = Random.Range(explosionImpulse.x, explosionImpulse.y);
        rb.AddForce(dir * strength, ForceMode.Impulse);
        rb.AddTorque(Random.insideUnitSphere * torqueImpulse, ForceMode.Impulse);
    }
}
