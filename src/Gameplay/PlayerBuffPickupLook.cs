/*
 * Tints a buff pickup in its buff's configured color. Awake finds the pickup and takes one of two
 * paths. A fixed buff is painted once from the config entry for its mapped type. The random pickup
 * gathers the colors of every droppable buff and stays enabled so Update can blend through them.
 * Paint serves both paths, writing into renderer property blocks and particle start colors while
 * keeping each target's own alpha.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// Окраска пикапа бафа: рендеры и партиклы красятся в цвет бафа из PlayerBuffsConfig.
    /// Случайный баф (buff_random) циклически плавно меняет цвет по бафам, которые из него выпадают.
    /// </summary>
    public class PlayerBuffPickupLook : MonoBehaviour
    {
        [SerializeField] private PPRHD_ItemPickup _pickup;
        [Tooltip("Рендеры, которым ставится цвет бафа через property block.")]
        [SerializeField] private Renderer[] _renderers = new Renderer[0];
        [Tooltip("Цветовые свойства шейдеров, ставятся те, что есть у материала.")]
        [SerializeField] private string[] _colorProperties = { "_Color", "_UnlitColor", "_BaseColor" };
        [Tooltip("Яркость для _UnlitColor, чтобы ядро светилось.")]
        [SerializeField] private float _unlitIntensity = 2f;
        [SerializeField] private ParticleSystem[] _particles = new ParticleSystem[0];
        [Tooltip("Случайный баф: сколько секунд держится один цвет, прежде чем перетечь в следующий.")]
        [SerializeField] private float _cycleTime = 0.6f;

        /// <summary>
        /// Colors of buffs with DropWeight above zero, in config list order; filled only for the
        /// random pickup.
        /// </summary>
        private readonly List<Color> _cycle = new List<Color>();
        private MaterialPropertyBlock _block;

        private void Awake()
        {
            if (_pickup == null)
                _pickup = GetComponent<PPRHD_ItemPickup>();

            _block = new MaterialPropertyBlock();
            // Starts disabled so Update runs only when Awake re-enables it for a cycle of two or
            // more colors, since Update takes the cycle count as a modulus.
            enabled = false;

            if (_pickup == null)
                return;

            if (_pickup.PprhdPickupType == PPRHD_ItemPickupType.buff_random)
            {
                var config = PlayerBuffsConfig.Instance;
                if (config != null)
                    foreach (var buff in config.Buffs)
                        if (buff.DropWeight > 0f)
                            _cycle.Add(buff.Color);

                if (_cycle.Count > 0)
                    Paint(_cycle[0]);

                enabled = _cycle.Count > 1;
                return;
            }

            var type = _pickup.PprhdPickupType.ToBuff();
            var buffConfig = PlayerBuffsConfig.For(type);
            if (buffConfig != null)
                Paint(buffConfig.Color);
        }

        private void Update()
        {
            // Example: _cycleTime 0.6 and Time.time 1.5 give time 2.5; with three colors index is
            // 2 and the fraction 0.5 smooths to 0.5, so the color sits halfway between the last
            // and the first color.
            var time = Time.time / Mathf.Max(0.01f, _cycleTime);
            var index = (int)time % _cycle.Count;
            var t = Mathf.SmoothStep(0f, 1f, time - Mathf.Floor(time));
            Paint(Color.Lerp(_cycle[index], _cycle[(index + 1) % _cycle.Count], t));
        }

        private void Paint(Color buffColor)
        {
            foreach (var renderer in _renderers)
            {
                if (renderer == null)
                    continue;

                var material = renderer.sharedMaterial;
                // Reads the renderer's current block so overrides of other properties survive;
                // only the color properties are replaced.
                renderer.GetPropertyBlock(_block);

                foreach (var property in _colorProperties)
                {
                    if (material == null || !material.HasProperty(property))
                        continue;

                    var color = buffColor;
                    // Alpha comes from the material's own value, so only the hue changes.
                    color.a = material.GetColor(property).a;
                    // Only RGB is scaled: red (1,0,0) with intensity 2 becomes (2,0,0) for a
                    // glowing core.
                    if (property == "_UnlitColor")
                        color = new Color(color.r * _unlitIntensity, color.g * _unlitIntensity, color.b * _unlitIntensity, color.a);
                    _block.SetColor(property, color);
                }

                renderer.SetPropertyBlock(_block);
                // Empties the shared block before the next renderer uses it.
                _block.Clear();
            }

            foreach (var particle in _particles)
            {
                if (particle == null)
                    continue;

                var main = particle.main;
                var color = buffColor;
                color.a = main.startColor.color.a;
                main.startColor = color;
            }
        }
    }
}
