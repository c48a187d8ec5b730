/*
 * Debug helper that logs the name of every DialogPopup in loaded scenes.
 */
using UI.Dialogs.Base;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Dialogs
{
    public class DialogPopup : DialogPopupBase<DialogPopup>
    {
        public static void FindAllDialogs()
        {
            // Passing true also finds inactive dialogs, which are usually hidden.
            var dialogs = FindObjectsOfType<DialogPopup>(true);
            foreach (var dialog in dialogs)
            {
                // The dialog is the log context, so selecting the entry highlights that object.
                Debug.Log($"{dialog.name}", dialog);
            }
        }
    }
}
