// Stand-in for Febucci Text Animator's typewriters (TypewriterCore, TypewriterByCharacter): shows or hides the animator's
// characters one per waitForNormalChars seconds of unscaled time, from the next Update on, then raises onTextShowed / onTextDisappeared.
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI.Core
{
    public abstract class TypewriterCore : MonoBehaviour
    {
        public UnityEvent onTextShowed = new UnityEvent();
        public UnityEvent onTextDisappeared = new UnityEvent();

        private TAnimCore _animator;
        private int _direction;
        private float _elapsed;

        private TAnimCore Animator => _animator != null ? _animator : _animator = GetComponent<TAnimCore>();

        protected abstract float WaitPerCharacter { get; }

        public void StartShowingText(bool restart = false)
        {
            if (Animator == null)
            {
                return;
            }
            if (restart)
            {
                Animator.VisibleCharacters = 0;
            }
            _direction = 1;
            _elapsed = 0f;
        }

        public void StartDisappearingText()
        {
            if (Animator == null)
            {
                return;
            }
            _direction = -1;
            _elapsed = 0f;
        }

        protected void Update()
        {
            if (_direction != 0)
            {
                Advance(Time.unscaledDeltaTime);
            }
        }

        private void Advance(float deltaTime)
        {
            var animator = Animator;
            if (animator == null)
            {
                _direction = 0;
                return;
            }
            var total = animator.CharactersCount;
            var visible = animator.VisibleCharacters;
            var wait = WaitPerCharacter;
            _elapsed += deltaTime;
            if (_direction > 0)
            {
                while (visible < total && (wait <= 0f || _elapsed >= wait))
                {
                    visible++;
                    _elapsed -= Mathf.Max(wait, 0f);
                }
                animator.VisibleCharacters = visible;
                if (visible >= total)
                {
                    _direction = 0;
                    onTextShowed.Invoke();
                }
            }
            else
            {
                while (visible > 0 && (wait <= 0f || _elapsed >= wait))
                {
                    visible--;
                    _elapsed -= Mathf.Max(wait, 0f);
                }
                animator.VisibleCharacters = visible;
                if (visible <= 0)
                {
                    _direction = 0;
                    onTextDisappeared.Invoke();
                }
            }
        }
    }
}

namespace Febucci.UI
{
    public class TypewriterByCharacter : Core.TypewriterCore
    {
        /// <summary>
        /// Every character waits this same time here; the real TypewriterByCharacter also waits
        /// longer after punctuation, which this stub does not do.
        /// </summary>
        public float waitForNormalChars = 0.03f;

        protected override float WaitPerCharacter => waitForNormalChars;
    }
}
