/*
 * A clickable letter: pressing it runs the base button action and then opens reading mode for this
 * letter on the game singleton.
 */
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class PPRHD_Letter : MELDEVO_button
{  
    [Multiline]
    public string FastText;
    public Sprite FastImage;
    public bool italic;
    public PPRHD_Data_LetterNoteContent Content;

    public string localisedTextResult
    {
        get
        {
            if (italic)
            {
                // Italic letters get an opening italic rich-text tag before the localized text.
                return "<i>" + FastText.Localized();
            }
            else
            {
                return FastText.Localized();
            }
        }
    }

    private void ReadLetter()
    {
        Singleton<PPRHD_Game>.Instance.EnableReadingMode(this);
    }
    public override void ButtonSpecificDefaultStuff()
    {
        
    }
    
    public override void ButtonAction()
    {
        base.ButtonAction();
        ReadLetter();
    }
}
