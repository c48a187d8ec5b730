using UnityEngine;

/// <summary>
/// Sits on the pencil ability's animator object and holds the pencil weapon the abilities hand it.
/// </summary>
public class pencil_animator_hack : MonoBehaviour
{
    public PPRHD_WPN_Pencil Pencil;
}
