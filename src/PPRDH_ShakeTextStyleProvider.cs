/*
 * When constructed, adds a TextAnimator_TMP to this object's TextMeshProUGUI unless one is already
 * attached; _textAnimator is set only when this code adds one.
 */
using Febucci.UI;
using TMPro;
using UnityEngine;

public class PPRDH_ShakeTextStyleProvider : BaseBehaviour
{
    TextMeshProUGUI _textMesh;
    TextAnimator_TMP _textAnimator;
    protected override void Construct()
    {
        base.Construct();
        _textMesh = GetComponent<TextMeshProUGUI>();
        if (_textMesh.GetComponent<TextAnimator_TMP>() == null) 
        _textAnimator = _textMesh.gameObject.AddComponent<TextAnimator_TMP>();
    }
}
