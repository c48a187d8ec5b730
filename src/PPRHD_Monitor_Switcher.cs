using UnityEngine;

/// <summary>
/// Switches a monitor's screen image on and off. Turned off with start set, the monitor stays
/// dark from its Start on as well.
/// </summary>
public class PPRHD_Monitor_Switcher : MonoBehaviour
{
    [SerializeField] private GameObject _image;
    [SerializeField] private bool _offAtStart;

    private void Start()
    {
        if (_offAtStart)
        {
            TurnImageOff();
        }
    }

    public void TurnImageOn()
    {
        _image.SetActive(true);
    }

    public void TurnImageOff(bool start = false)
    {
        _offAtStart |= start;
        _image.SetActive(false);
    }
}
