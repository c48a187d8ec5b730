/*
 * Swaps the scene Volume between its starting profile and the Psyco profile, and animates the
 * Psyco profile. On awake it caches the Volume and applies the brightness option to LiftGammaGain.
 * It also takes FilmGrain and ColorAdjustments from Psyco and stores the starting profile as the
 * normal one. Update then changes the grain texture and blends the colour filter every
 * PsycoModeImageChangeTime seconds, whichever profile is active.
 */
using Assets.Scripts.Utils;
using Extensions;
using System.Collections.Generic;
using Options;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Zenject;

public class PPRHD_VolumeController : Singleton<PPRHD_VolumeController>
{
    [Inject] private IGameOptions _gameOptions;
    public VolumeProfile Psyco;
    public VolumeProfile CurrentVolProfile { get => GetComponent<Volume>().profile; }
    public List<Sprite> PsycoModeImages;
    public List<Color> PsycoModeColors;
    VolumeProfile _normal;
    float PsycoModeImageChangeTimer;
    public float PsycoModeImageChangeTime = .5f;
    private Volume _volume;
    FilmGrain filmGrainComp;
    ColorAdjustments colorAdjustmentsComp;
    GameObject Flies;
    Color oldPsycoColor, newPsycoColor;
    protected override void OnAwake()
    {
        base.OnAwake();
        if (GetComponent<Volume>())
        {
            _volume = GetComponent<Volume>();
        }
        else
        {
            // Without a Volume, nothing else is cached, so Update returns early every frame.
            return;
        }

        var instance = Singleton<PPRHD_VolumeController>.Instance;

        if (instance.GetVolume() && instance.GetVolume().profile != null)
        {
            if (instance.GetVolume().profile.TryGet(out LiftGammaGain lgg))
            {
                // Only the w component carries brightness: an option value of 50 gives a gain of
                // (0, 0, 0, 0.5).
                lgg.gain.Override(new Vector4(0, 0, 0, _gameOptions.BrightnessVolume / 100f));
            }
        }

        VolumeProfile vp = Psyco;        

        if (vp.TryGet<FilmGrain>(out FilmGrain fg))
        {
            filmGrainComp = fg;
        }
        if (vp.TryGet<ColorAdjustments>(out ColorAdjustments ca))
        {
            colorAdjustmentsComp = ca;
            oldPsycoColor = colorAdjustmentsComp.colorFilter.value;
            // The first blend target is taken through NextItem before any frame runs.
            newPsycoColor = PsycoModeColors.NextItem();
        }

        _normal = Singleton<PPRHD_VolumeController>.Instance.GetVolume().profile;
    }
    public Volume GetVolume()
    {
        return _volume;
    }

    public void SetNormalMode()
    {
        _volume.profile = _normal;
        if (Flies)
        {
            Destroy(Flies);
        }
    }

    public void SetPsycoMode()
    {
        _volume.profile = Psyco;        
    }

    private void Update()
    {
        // Update does nothing unless Psyco contains both a FilmGrain and a ColorAdjustments
        // component.
        if (filmGrainComp == null || colorAdjustmentsComp == null)
        {
            return;
        }
        if (PsycoModeImageChangeTimer > 0)
        {
            PsycoModeImageChangeTimer -= Time.deltaTime;
            // The blend fraction rises from 0 to 1 as the timer runs down. With a time of 0.5 and
            // 0.25 left, the filter is halfway between the two colours.
            colorAdjustmentsComp.colorFilter.value = Color.Lerp(oldPsycoColor, newPsycoColor, 1f - PsycoModeImageChangeTimer / PsycoModeImageChangeTime);
        }
        else
        {
            // The timer starts at 0, so the first Update picks a new texture and colour right
            // away.
            PsycoModeImageChangeTimer = PsycoModeImageChangeTime;
            filmGrainComp.texture.value = PsycoModeImages.NextItem().texture;
            oldPsycoColor = colorAdjustmentsComp.colorFilter.value;
            newPsycoColor = PsycoModeColors.NextItem();
        }
    }
}
