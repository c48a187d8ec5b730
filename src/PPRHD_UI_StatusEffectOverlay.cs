/*
 * Fades named status-effect overlay images in and out instead of toggling them. OnAwake records a
 * state for each child with an Image. EnableGameObject only flips a state's Enabled flag and
 * timestamps the disable. Update moves each active overlay's visibility toward 1 or 0 and
 * deactivates the overlay once it has fully faded. Toxic-named overlays also grow an alpha
 * multiplier while shown, and the Death overlay fades in on unscaled time.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.UI;

public class PPRHD_UI_StatusEffectOverlay : Singleton<PPRHD_UI_StatusEffectOverlay>
{
    [SerializeField] float _fadeInTime = 1f;
    [SerializeField] float _fadeOutTime = 1f;
    [SerializeField] float _fadeOutDelay = 1.2f;
    [SerializeField] float _extinguishFadeOutTime = 0.3f;
    [SerializeField] float _toxicGrowTime = 6f;
    [SerializeField] float _toxicMaxAlphaMultiplier = 3f;
    [SerializeField] float _deathFadeInTime = 0.4f;

    readonly List<OverlayState> _states = new List<OverlayState>();

    public List<GameObject> children;

    private class OverlayState
    {
        public GameObject GameObject;
        public Image Image;
        public float BaseAlpha;
        public bool Grows;
        public bool IsDeath;
        public bool Enabled;
        /// <summary>
        /// Fade factor from 0 to 1, multiplied into BaseAlpha.
        /// </summary>
        public float Visibility;
        /// <summary>
        /// Toxic growth from 0 to 1; raises alpha from BaseAlpha toward BaseAlpha ×
        /// _toxicMaxAlphaMultiplier.
        /// </summary>
        public float Growth;
        public float DisabledTime;
        public bool Extinguished;
    }

    static void SetAlpha(Image image, float alpha)
    {
        Color color = image.color;
        color.a = alpha;
        image.color = color;
    }

    protected override void OnAwake() 
    {
        foreach (GameObject go in children)
        {
            if (go == null)
            {
                continue;
            }
            if (!go.TryGetComponent(out Image image))
            {
                continue;
            }

            _states.Add(new OverlayState
            {
                GameObject = go,
                Image = image,
                BaseAlpha = image.color.a,
                Grows = go.name == MELDEVO_StatusEffect.OverlayStyle.Toxic.ToString(),
                IsDeath = go.name == MELDEVO_StatusEffect.OverlayStyle.Death.ToString(),
                Enabled = go.activeSelf,
                Visibility = go.activeSelf ? 1f : 0f
            });

            // Objects that start inactive are zeroed so their first activation fades in from
            // nothing.
            if (!go.activeSelf)
            {
                SetAlpha(image, 0f);
            }
        }
    }

    public void EnableGameObject(MELDEVO_StatusEffect.OverlayStyle nameEnum, bool enable, bool extinguished = false)
    {
        string name = nameEnum.ToString();
        foreach (OverlayState state in _states)
        {
            if (state.GameObject != null && state.GameObject.name == name)
            {
                // Only the enabled-to-disabled transition stamps the time, so repeated disable
                // calls don't restart the fade-out delay.
                if (!enable && state.Enabled)
                {
                    state.DisabledTime = Time.time;
                    state.Extinguished = extinguished;
                }
                state.Enabled = enable;
                // Disabling leaves the object active so Update can fade it, and Update deactivates
                // it once it is invisible.
                if (enable)
                {
                    state.GameObject.SetActive(true);
                }
                return;
            }
        }

        // Fallback for anything not registered: plain toggle, no fade.
        foreach (GameObject go in children)
        {
            if (go != null && go.name == name)
            {
                go.SetActive(enable);
                return;
            }
        }
    }

    void Update()
    {                
        float dt = Time.deltaTime;

        foreach (OverlayState state in _states)
        {
            // Inactive objects are skipped, so fading only continues while the object stays
            // active.
            if (state.GameObject == null || !state.GameObject.activeSelf)
            {
                continue;
            }

            if (state.Enabled)
            {
                float fadeInTime = state.IsDeath ? _deathFadeInTime : _fadeInTime;
                float step = state.IsDeath ? Time.unscaledDeltaTime : dt;
                // Max(0.01, ...) guards against a zero time; with fadeInTime 1 at 60 fps,
                // visibility rises 1/60 per frame. Death uses unscaled time, so it still fades in
                // when timeScale is 0.
                state.Visibility = Mathf.MoveTowards(
                    state.Visibility,
                    1f,
                    step / Mathf.Max(0.01f, fadeInTime));

                if (state.Grows)
                {
                    state.Growth = Mathf.MoveTowards(
                        state.Growth,
                        1f,
                        dt / Mathf.Max(0.01f, _toxicGrowTime));
                }
            }
            else if (state.Extinguished)
            {
                // Snuffed out: clear fast without the fade-out delay.
                state.Visibility = Mathf.MoveTowards(
                    state.Visibility,
                    0f,
                    Time.unscaledDeltaTime / Mathf.Max(0.01f, _extinguishFadeOutTime));
            }
            else if (Time.time - state.DisabledTime >= _fadeOutDelay)
            {
                // Starts only after _fadeOutDelay seconds of scaled time since the disable (1.2 s
                // by default), then takes _fadeOutTime.
                state.Visibility = Mathf.MoveTowards(
                    state.Visibility,
                    0f,
                    dt / Mathf.Max(0.01f, _fadeOutTime));
            }

            // Growth isn't reset while fading out, so a toxic overlay keeps its boost: base 0.3 at
            // growth 0.5 with multiplier 3 gives 0.3 × 2 = 0.6.
            float toxicBoost = Mathf.Lerp(1f, _toxicMaxAlphaMultiplier, state.Growth);
            SetAlpha(state.Image, Mathf.Clamp01(state.BaseAlpha * toxicBoost * state.Visibility));

            // Fully gone: reset growth and switch it off.
            if (!state.Enabled && state.Visibility <= 0f)
            {
                // Resetting growth makes the next activation start again from the base alpha.
                state.Growth = 0f;
                state.GameObject.SetActive(false);
            }
        }
    } 
}
