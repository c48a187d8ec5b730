/*
 * Unity component holding three public, inspector-editable settings; it defines no behavior of its
 * own.
 */
using UnityEngine;

public class PPRHD_SliderCustomization : MonoBehaviour {
    public bool Presise = false;
    public bool CustomValueStep = false;
    public float ValueStep = 1.0f;
}
