using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class DEBUGRebuildUi : MonoBehaviour
{
    public bool autoRebuild;

    //Timer now owns this continuation and cancels it with this MonoBehaviour.
    private void OnEnable()
    {
        // The layout rebuild runs shortly after enable. The cast throws if this object has no
        // RectTransform.
        if (autoRebuild) Timer.Register(0.01f, () => { LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform); }, null, false, true, this);
    }

    public void RebuildGridLayout()
    {
        Debug.Log("RebuildGridLayout");
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
    }
}
