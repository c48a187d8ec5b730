/*
 * Base for character-window widgets that follow a shared preview property. Setup stores the
 * property and subscribes OnCharacterPreview to it while skipping its current value, so subclasses
 * only hear later changes; the subscription is tied to this component through UniRx AddTo.
 */
using UI.Base;
using UniRx;
using UnityEngine;

namespace Characters.UI.Widgets
{
    public abstract class CharacterPopupWidget : BaseBehaviour, IWindowWidget
    {
        protected IReadOnlyReactiveProperty<Character> PreviewCharacter { get; private set; }
        
        public virtual void Setup(IReadOnlyReactiveProperty<Character> previewCharacter, GameMode gameMode)
        {
            PreviewCharacter = previewCharacter;
            
            previewCharacter.SkipLatestValueOnSubscribe()
                .Subscribe(OnCharacterPreview)
                .AddTo(this);
        }

        public abstract void OnCharacterPreview(Character character);
        public virtual void OnWindowOpened() { }
        public virtual void OnWindowClosed() { }
    }
}
