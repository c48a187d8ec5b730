/*
 * Fluent builder for dialog popups: each method returns the popup, so buttons, a hold button with
 * optional duration, vertical layout and alarm style can be chained.
 */
using System;
using Controls;

namespace UI.Dialogs.Base
{
    public interface IDialogPopupBase
    {
        IDialogPopupBase AddButton(string text, Action callback = null, params GameKey[] hotKeys);
        IDialogPopupBase AddOk(Action callback = null);
        IDialogPopupBase AddYes(Action callback = null);
        IDialogPopupBase AddNo(Action callback = null);
        IDialogPopupBase AddHold(Action callback = null, float? duration = null);
        IDialogPopupBase Vertical();
        IDialogPopupBase Alarm();
    }
}
