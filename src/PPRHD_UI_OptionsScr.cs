/*
 * Fills the options screen from the current display mode, quality level, available resolutions,
 * FMOD bus volumes and saved PlayerPrefs values. It then attaches listeners that save slider and
 * toggle changes back to PlayerPrefs. ChangeWindowedMode, SetResolution and ChangeQuality are
 * public entry points that take dropdown indices. They use the same index mapping that Start uses
 * to set the initial dropdown values.
 */
using System;
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class PPRHD_UI_OptionsScr : MonoBehaviour
{
    [Inject] private IGameSounds _gameSounds;
    [SerializeField] private Slider mouseSensitivitySlider;
    [SerializeField] private TMP_Text mouseSensitivityText;
    
    public Slider masterSoundSlider;
    public Slider musicSoundSlider;
    public TMP_Text masterSoundSliderText;
    
    public Slider fovSlider;
    public TMP_Text fovSliderText;
    
    private PPRHD_player_locomotion_rb player;
    public List<RebindActionUI> RebindActionUis;
    public Toggle InvertMouse;

    public TMP_Dropdown WindowedDropdown;
    public TMP_Dropdown QualityDropdown;
    public TMP_Dropdown ResolutionsDropdown;
    private Resolution[] _resolutions;
    private int CurrentResIndex;
    
    private void Start()
    {
        #region windowedmode
        // The dropdown order is 0 for borderless full screen, 1 for maximized window and 2 for
        // windowed. Any other mode, such as exclusive full screen, leaves the dropdown value
        // unchanged.
        switch (Screen.fullScreenMode)
        {
            case FullScreenMode.Windowed:
                WindowedDropdown.value = 2;
                break;
            case FullScreenMode.FullScreenWindow:
                WindowedDropdown.value = 0;
                break;
            case FullScreenMode.MaximizedWindow:
                WindowedDropdown.value = 1;
                break;
        }
        #endregion
        #region qualitymode
        // This assumes the dropdown options are listed in the same order as the project's quality
        // levels.
        QualityDropdown.value = QualitySettings.GetQualityLevel();
        #endregion
        #region ResolutionsMode

        // Options are built in Screen.resolutions order, so each dropdown index equals the array
        // index that SetResolution reads.
        _resolutions = Screen.resolutions;
        ResolutionsDropdown.ClearOptions();
        List<string> options=new List<string>();
        foreach (Resolution t in _resolutions)
        {
            string option=t.width.ToString()+" X "+t.height.ToString()+" "+ t.refreshRate.ToString() +" Hz";
            options.Add(option);
        }

        // Several refresh rates can share one size, so the last match wins. If nothing matches the
        // current screen size, CurrentResIndex stays 0.
        for (int i = 0; i < _resolutions.Length; i++)
        {
            if (_resolutions[i].width==Screen.width && _resolutions[i].height==Screen.height)
            {
                CurrentResIndex = i;
            }
        }
        
        ResolutionsDropdown.AddOptions(options);
        ResolutionsDropdown.value = CurrentResIndex;
        ResolutionsDropdown.RefreshShownValue();


        #endregion
        
        // The player is cached only when a locomotion instance exists when Start runs.
        if (PPRHD_player_locomotion_rb.Instance != null)
        {
            player = PPRHD_player_locomotion_rb.Instance;
        }
        // When the key has never been saved, the slider starts at 100. The label shows the value
        // truncated to a whole number.
        mouseSensitivitySlider.value = PlayerPrefs.GetFloat("PPRHD_MouseSense", 100);
        mouseSensitivityText.text = ((int)mouseSensitivitySlider.value) + "";
        mouseSensitivitySlider.onValueChanged.AddListener(HandleSliderValueUpdateSense);

        #region SoundValueSetupBlock

        var master = 0f;
        // FMOD reports volume on a 0 to 1 scale, and the slider uses 0 to 100, so 0.8 becomes 80.
        // The music slider gets no label text.
        _gameSounds.Master.getVolume(out master);
        masterSoundSlider.value = master*100f;
        masterSoundSliderText.text = ((int)(master*100f)) + "";
        masterSoundSlider.onValueChanged.AddListener(HandleSliderValueUpdateVolume);
        var music =0f;
        _gameSounds.Music.getVolume(out music);
        musicSoundSlider.value = music*100f;
        musicSoundSlider.onValueChanged.AddListener(HandleSliderValueUpdateVolumeMusic);
        #endregion
        #region FovSliderSetupBlock

        // The default of 90 is used until the first change is saved under this key.
        fovSlider.value = PlayerPrefs.GetFloat("PPRHD_FovSlider", 90f);
        fovSliderText.text = ((int)fovSlider.value) + "";

        // The lambda passes the FOV slider, its label and its key to the shared handler.
        fovSlider.onValueChanged.AddListener(delegate (float sliderValue)
        {
            HandleSliderValueUpdate(fovSlider, fovSliderText,sliderValue,"PPRHD_FovSlider");
        });
        #endregion
        // PlayerPrefs cannot store a bool, so the toggle is saved as 0 or 1 and converted back
        // here. It defaults to off.
        InvertMouse.isOn = Convert.ToBoolean(PlayerPrefs.GetInt("PPRHD_InvertMouse", Convert.ToInt32(false)));
        InvertMouse.onValueChanged.AddListener((arg0 => { PlayerPrefs.SetInt("PPRHD_InvertMouse", Convert.ToInt32(arg0)); }));
    }



    private void HandleSliderValueUpdateSense(float sliderValue)
    {
        // The handler reads the slider itself rather than the parameter. Both hold the same value
        // when the event fires.
        mouseSensitivityText.text = ((int)mouseSensitivitySlider.value) + "";
        PlayerPrefs.SetFloat("PPRHD_MouseSense", mouseSensitivitySlider.value);
    }
    
    private void HandleSliderValueUpdateVolume(float sliderValue)
    {
    }
    private void HandleSliderValueUpdateVolumeMusic(float sliderValue)
    {
    }
    /// <summary>
    /// The label truncates while the stored value keeps the fraction: 90.7 shows "90" but saves
    /// 90.7.
    /// </summary>
    private void HandleSliderValueUpdate(Slider slider, TMP_Text valText, float sliderValue, string PlayerPrefsValName)
    {
        valText.text = ((int)sliderValue)+ "";
        PlayerPrefs.SetFloat(PlayerPrefsValName, sliderValue);
    }

    public void ChangeWindowedMode(int index)
    {
        
        switch(index)
        {
            case 0 :
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                break;
            case 1:
                Screen.fullScreenMode = FullScreenMode.MaximizedWindow;
                break;
            case 2:
                Screen.fullScreenMode = FullScreenMode.Windowed;
                break;
        }
    }

    public void SetResolution(int index)
    {
        // The index must be valid for the array filled in Start, so Start must run before this is
        // called.
        Resolution reso = _resolutions[index];
        // Windowed and maximized modes request a non-fullscreen resolution. Borderless and
        // exclusive full screen request fullscreen.
        if (Screen.fullScreenMode==FullScreenMode.Windowed || Screen.fullScreenMode==FullScreenMode.MaximizedWindow)
        {
            Screen.SetResolution(reso.width, reso.height, false);
        }
        else
        {
            Screen.SetResolution(reso.width, reso.height, true);
        }
    }

    public void ChangeQuality(int index)
    {
        // Only indices 0 to 2 are applied, and any other index is ignored. The true argument also
        // applies expensive quality changes such as anti-aliasing.
        switch(index)
        {
            case 0 :
                QualitySettings.SetQualityLevel(0,true);
                break;
            case 1:
                QualitySettings.SetQualityLevel(1, true);
                break;
            case 2:
                QualitySettings.SetQualityLevel(2, true);
                break;
        }
    }
    
}
