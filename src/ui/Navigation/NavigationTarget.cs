/*
 * Marks a UI element as a navigation stop. On Awake it caches its RectTransform, parent group,
 * optional HotKey, and the first Button, Toggle, Slider or TMP_Dropdown on the object, then
 * registers with the nearest IWindowNavigation above it. CursorTransform lets the cursor wrap a
 * different rect than the target itself.
 */
using Controls.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Navigation
{
    public class NavigationTarget : MonoBehaviour
    {
        public bool IgnoreThisTarget;
        public bool HideCursorIcon;
        [SerializeField] private RectTransform _customCursorTarget;
        public RectTransform Transform { get; private set; }
        public RectTransform CursorTransform => _customCursorTarget ? _customCursorTarget : Transform;
        public bool HasCustomCursorTarget => _customCursorTarget;
        public Component Target { get; private set; }
        public NavigationTargetsGroup Group { get; private set; }
        public HotKey HotKey { get; private set; }
        /// <summary>
        /// Center computed from the world position using sizeDelta as the size, without scale or
        /// rotation; for example, pivot (0,0) and size (100,40) adds (50,20).
        /// </summary>
        public Vector2 Position
        {
            get
            {
                Vector3 position = Transform.position;
                Vector2 size = Transform.sizeDelta;
                Vector2 pivot = Transform.pivot;

                Vector2 pivotOffset = new Vector2(
                    size.x * pivot.x,
                    size.y * pivot.y
                );

                return (Vector2)position - pivotOffset + size * 0.5f;
            }
        }

        /// <summary>
        /// Targets whose HotKey has a real key are left out of navigation.
        /// </summary>
        public bool IsEnabled =>
            enabled && gameObject.activeInHierarchy && (!HotKey || HotKey.Key == Controls.GameKey.None);

        private IWindowNavigation _windowNavigation;

        private void Awake()
        {
            Group = GetComponentInParent<NavigationTargetsGroup>();
            Transform = GetComponent<RectTransform>();
            HotKey = GetComponent<HotKey>();
            foreach (var targetType in _targetTypes)
                if (TryGetComponent(targetType, out var target))
                {
                    Target = target;
                    break;
                }

            _windowNavigation = GetComponentInParent<IWindowNavigation>();
            // Runs after all cached fields are set, so the window sees a complete target.
            _windowNavigation?.OnTargetAwaked(this);
        }

        private static readonly System.Type[] _targetTypes = new[]
        {
            typeof(Button),
            typeof(Toggle),
            typeof(Slider),
            typeof(TMPro.TMP_Dropdown),
        };
    }
}
