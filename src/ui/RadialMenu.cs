/*
 * Shows a weapon wheel. On open it can start slow motion, builds one pooled sector per weapon and
 * fades in. Each frame it turns stick input, or accumulated mouse input, into a 1-based sector
 * index. On close it equips or toggles the picked weapon, returns the sectors to the pool and
 * fades out. Two reactive properties, shared with every sector through Setup, carry the hovered
 * index and the picked index, with 0 meaning none. The sectors list is filled only in Open and
 * emptied only in CloseInternal, so per-frame input and closing rely on Open having run first.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using UI.Base;
using UniRx;
using UnityEngine;
using Zenject;

namespace UI
{
    public class RadialMenu : BaseWindow<RadialMenu>
    {
        [Inject] private IWeapons _weapons;
        [Inject] private IGame _game;

        [SerializeField] private float _delay = 0.1f;
        [SerializeField] private bool _runSlowMo = true;
        [SerializeField] private float _slowMoTransitionInDuration = 0.3f;
        [SerializeField] private float _slowMoTransitionOutDuration = 0.1f;
        
        [SerializeField] private GameObject _noWeapons;
        [SerializeField] private float _deadZone = 0.5f;

        [SerializeField] private Transform _cursor;
        /// <summary>
        /// Accumulated mouse offset from the menu center in local units, clamped to _radius in
        /// GetInput and zeroed on close. Its serialized value is where the cursor starts on the
        /// first open.
        /// </summary>
        [SerializeField] private Vector2 _totalInput;

        [Header("View")]
        [SerializeField] private int _radius = 240;
        [SerializeField] private bool _showOnlyAvailable = true;
        [SerializeField] private bool _useCursor = true;

        /// <summary>
        /// Hovered sector, 1-based, and 0 while input stays inside the dead zone.
        /// </summary>
        private readonly ReactiveProperty<int> _currentSector = new ReactiveProperty<int>();
        /// <summary>
        /// Sector that closing would choose: the hovered one, or, while input is centered, the last
        /// hovered sector with an available weapon.
        /// </summary>
        private readonly ReactiveProperty<int> _pickedSector = new ReactiveProperty<int>();

        [SerializeField] private List<RadialMenuSector> _sectors;
        
        private ChildrenPool<RadialMenuSector> _sectorsPool;
        private int _lastEngagedSector;

        private CanvasGroup _canvasGroup;
        private Tween _alphaTween;


        public float Delay => _delay;
        public float Radius => _radius;
        public float OpenTime { get; private set; }

        /// <summary>
        /// With default values this is 0.3 / 4 = 0.075 seconds of unscaled time after Open. An
        /// unforced close before that picks no weapon.
        /// </summary>
        public bool IsFullyShown => OpenTime > _slowMoTransitionInDuration / 4f;

        
        public override bool CanBeClosedByPressedBack => false;
        public override bool PausesGameplay => false;


        protected override void Construct()
        {
            base.Construct();

            _canvasGroup = GetComponent<CanvasGroup>();
            _canvasGroup.alpha = 0f;
            
            _sectorsPool = new ChildrenPool<RadialMenuSector>(this);
            
            // Hides the cursor whenever the input source switches to gamepad and shows it
            // otherwise.
            InputSource.Subscribe(source => _cursor.SetActive(source != Controls.GameInputSource.Gamepad))
                       .AddTo(this);
        }

        public override RadialMenu Open(params object[] args)
        {
            if (_runSlowMo)
            {
                _game.RunSlowMo(0.2f, _slowMoTransitionInDuration);
            }

            OpenTime = 0f;

            _cursor.localPosition = _totalInput;
            _cursor.SetActive(_useCursor && InputSource.Value != Controls.GameInputSource.Gamepad);
            
            InitializeSectors();

            _alphaTween?.Kill();
            _alphaTween = _canvasGroup.DOFade(1f, _slowMoTransitionInDuration);

            return base.Open(args);
        }

        protected override void OnUpdate()
        {
            // Uses unscaled time so slow motion does not stretch the wait for IsFullyShown.
            OpenTime += Time.unscaledDeltaTime;

            Vector2 input = GetInput();
            _cursor.localPosition = input;
            // Mouse input is measured in local units, so its dead zone scales with the radius (0.5
            // × 240 = 120 by default). Stick input keeps the raw 0.5.
            float deadZone = InputSource.Value != Controls.GameInputSource.Gamepad && _useCursor
                                 ? _deadZone * _radius
                                 : _deadZone;

            if (input.magnitude > deadZone)
            {
                int lastIndex = _currentSector.Value;
                int newIndex = RadialMenuSector.GetSectorIndex(input.normalized, _sectors.Count);
                int delta = Mathf.Abs(lastIndex - newIndex);
                
                // Indices are compared directly, so with 6 sectors a move from 6 to 1 gives 5,
                // which is treated here as a step of one.
                if (delta == _sectors.Count - 1)
                {
                    delta = 1; //wrapped between last and first
                }

                // A new index is taken when its sector holds an available weapon, when input skips
                // more than one sector, or when it exceeds the count. The last case happens with
                // one sector, because GetSectorIndex then splits the circle into halves. Stepping
                // onto an adjacent unavailable sector keeps the old index.
                if (newIndex > 0 && (newIndex > _sectors.Count || _sectors[newIndex - 1].IsWeaponAvailable || delta > 1))
                {
                    SetSectorIndex(newIndex);
                }
            }
            else
            {
                // Centering drops the hovered index to 0, while SetSectorIndex keeps the last
                // available sector as picked.
                SetSectorIndex(0);
            }
        }

        private Vector2 GetInput()
        {
            if (GameInput.IsGamepad || !_useCursor)
            {
                return GameInput.GetCameraInput();
            }

            IncreaseTotalInput();

            // Keeps the target on the wheel's rim: (300, 400) has length 500 > 240, so it becomes
            // (144, 192).
            if (_totalInput.magnitude > _radius)
            {
                _totalInput.Normalize();
                _totalInput *= _radius;
            }

            // Moves 80% of the way from the cursor's current position toward the target each
            // frame, which smooths cursor motion.
            return Vector2.Lerp(_cursor.localPosition, _totalInput, 0.8f);
        }

        public void IncreaseTotalInput()
        {
            Vector2 increment = GameInput.GetCameraInputRaw();
            _totalInput += increment;
        }

        public bool TrySelectAndClose()
        {
            int sector = _currentSector.Value;

            // Checks the hovered sector, not the picked one. On success, the forced close also
            // skips the IsFullyShown check.
            if (sector <= 0 || sector > _sectors.Count || !_sectors[sector - 1].IsWeaponAvailable)
            {
                return false;
            }

            CloseInternal(true);

            return true;
        }

        public override void Close()
        {
            CloseInternal(false);
        }

        private void CloseInternal(bool force)
        {
            if (_runSlowMo)
            {
                _game.StopSlowMo(_slowMoTransitionOutDuration);
            }

            int sector = _pickedSector.Value;
            PPRHD_WPN_Base weapon = null;

            // Without force, a picked sector counts only once the menu is fully shown.
            if (sector > 0 && sector <= _sectors.Count && (IsFullyShown || force))
            {
                RadialMenuSector menuSector = _sectors[sector - 1];

                if (menuSector.IsWeaponAvailable)
                {
                    weapon = menuSector.Weapon;
                }
            }

            // The weapon is read before this call because it empties _sectors.
            ResetSectors();

            if (weapon != null)
            {
                // Picking the weapon already equipped toggles its double barrel instead of
                // re-equipping it.
                if (weapon == _weapons.EquippedWeapon)
                {
                    _weapons.ToggleDoubleBarrel(weapon.myWeaponType);
                }
                else
                {
                    _weapons.Equip(weapon.myWeaponType, false);
                }
            }
            
            _totalInput = Vector2.zero;
            _cursor.Deactivate();

            _alphaTween?.Kill();
            _alphaTween = _canvasGroup.DOFade(0f, _slowMoTransitionInDuration)
                                      .OnComplete(null);

            base.Close();
        }

        private void InitializeSectors()
        {
            // With _showOnlyAvailable off, weapons the player lacks still get sectors, which Setup
            // marks unavailable.
            PPRHD_weapon_type[] weapons = _showOnlyAvailable ? _weapons.AvailableWeapons.ToArray() : _weapons.AllPossibleWeapons.ToArray();
            bool noWeapons = weapons.Length == 0;
            _noWeapons.SetActive(noWeapons);

            if (noWeapons)
            {
                return;
            }
            
            for (int i = 0; i < weapons.Length; i++)
            {
                PPRHD_weapon_type weaponType = weapons[i];
                // Sector indices start at 1 so that 0 can stand for none.
                _sectorsPool.Pop()
                            .Setup(_currentSector, _pickedSector, weaponType, i + 1, weapons.Length)
                            .AddTo(_sectors);
            }
        }

        private void ResetSectors()
        {
            _sectors.ForEach(_sectorsPool.Push);
            _sectors.Clear();

            _currentSector.Value = 0;
            _pickedSector.Value = 0;
            _lastEngagedSector = 0;
        }

        private void SetSectorIndex(int value)
        {
            _currentSector.Value = value;

            // Example: hovering 3 with a weapon sets _lastEngagedSector to 3. Then hovering 0 sets
            // current 0 and picked 3.
            if (value > 0 && value <= _sectors.Count && _sectors[value - 1].IsWeaponAvailable)
            {
                _lastEngagedSector = value;
            }

            _pickedSector.Value = value > 0 ? value : _lastEngagedSector;
        }
    }
}
