/*
 * Yes/no dialog opened under the "save_rewrite" key, where Yes runs the caller's action; each open
 * also refreshes a child ScreenshotUI for the last save.
 */
using UI.Dialogs.Base;
using Saves.UI;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Dialogs
{
    public class LoadSaveDialog : DialogPopupBase<LoadSaveDialog>
    {
        private ScreenshotUI _screenshot;
        
        public LoadSaveDialog Open(Action onConfirm)
        {
            this.Open("save_rewrite")
                .AddYes(onConfirm)
                .AddNo();

            if (_screenshot == null)
                _screenshot = GetComponentInChildren<ScreenshotUI>();
            
            _screenshot.InitLastSave();
            
            return this;
        }
    }
}
