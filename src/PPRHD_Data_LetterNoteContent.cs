/*
 * ScriptableObject asset, created from the editor Create menu, holding one GameObject reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PPRHD_Data_LetterNoteContent_", menuName = "DALDELOR/Data/PPRHD_Data_LetterNoteContent")]
public class PPRHD_Data_LetterNoteContent : ScriptableObject
{
    public GameObject UI_Object;
}
