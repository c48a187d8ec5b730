/*
 * Expanding ring hazard. Each frame it grows its size by SizeSpeed and gives DonutGenerator and
 * DonutCollider the same radius, so the mesh and the trigger stay matched. It also drives a shader
 * float from the ratio of size to MaxRadius. A player who enters the trigger takes one hit scaled
 * by difficulty. With AutoDestroy set, the object removes itself once its size reaches MaxRadius.
 */
using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;
using Configs;

namespace DALDELOR.Scripts
{
    public class PPRHD_DeathWave : MonoBehaviour
    {
        public DonutGenerator DonutGenerator;
        public DonutCollider DonutCollider;
        public float MaxRadius = 5f;
        public float SizeSpeed = 15;

        public float DamageAmount = 10f;

        public bool AutoDestroy = true;
        PPRHD_Player_Health PlayerHealth => Singleton<PPRHD_player_locomotion_rb>.Instance.Health;

        private float height = 0.5f; // line height
        private float meshSizeMultiplier = 1;

        private MeshRenderer _meshRenderer;

        private float ColorMultipler;

        private bool DamageDealt = false;

        private float timeFromStart;

        void ResetSize()
        {
            DamageDealt = false;
            ColorMultipler = 0f;
            meshSizeMultiplier = 1f;
            timeFromStart = 0;
        }

        void Awake()
        {
            _meshRenderer = DonutGenerator.GetComponent<MeshRenderer>();
        }


        void Start()
        {
            // Growth starts at 3.25, not 1. With MaxRadius 5 and SizeSpeed 15, the ring reaches
            // full size after (5 - 3.25) / 15 ≈ 0.12 seconds.
            meshSizeMultiplier = 3.25f;
        }

        void Update()
        {
            timeFromStart += Time.deltaTime;
            meshSizeMultiplier += Time.deltaTime * SizeSpeed;

            // Mathf.Lerp clamps its factor, so the value starts at 3.25 / 5 = 0.65 and holds at 1
            // once the size passes MaxRadius.
            ColorMultipler = Mathf.Lerp(0f, 1f, meshSizeMultiplier / MaxRadius);

            _meshRenderer.material.SetFloat("_TimeMy", ColorMultipler);

            // Both components get the size minus torusRadius, so the drawn ring and the trigger
            // area grow together.
            DonutGenerator.curveRadius = meshSizeMultiplier - DonutGenerator.torusRadius;
            DonutCollider.donutRadius = meshSizeMultiplier - DonutGenerator.torusRadius;

            if(meshSizeMultiplier >= MaxRadius)
            {
                if (AutoDestroy == true)
                {
                    Destroy(gameObject);
                }
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("PPRHD_PlayerTag"))
            {
                // The flag blocks further hits for as long as it stays set. For example,
                // DamageAmount 10 with EnemyDamageMp 1.5 deals 15 once.
                if (DamageDealt == false)
                {
                    DamageDealt = true;

                    PPRHD_Damage damage = new PPRHD_Damage();
                    damage.DamageAmount = DamageAmount * Difficulty.Current.EnemyDamageMp;

                    PlayerHealth.Damage(damage);
                }
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.DrawLine(transform.position, transform.position + Vector3.up * height);

            Color defaultColor = Gizmos.color;
            Color clearColor = defaultColor;
            clearColor.a = .5f;


            Gizmos.color = new Color();
            Gizmos.DrawSphere(transform.position, 1f);
            Gizmos.color = defaultColor;

            GizmoUtility.HandleLabel(transform.position, "DeathWave", 1, Color.white);
        }

    }
}
