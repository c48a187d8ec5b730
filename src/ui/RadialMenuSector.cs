/*
 * Shows one weapon slot of the radial menu. Setup fills icon or name, ammo and slot key, places
 * the slot on the circle, and subscribes to the menu's hovered and picked indices to scale, mark
 * and update the double-barrel icon. GetSectorIndex is the static inverse of the placement: it
 * maps an input direction to the same 1-based index. Subscriptions collect in _disposables and are
 * disposed in OnDisable, which also resets scale and rotation, so a pooled sector can be set up
 * again.
 */
using DG.Tweening;
using Extensions;
using Inventory;
using Localization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI
{
    public class RadialMenuSector : BaseBehaviour
    {
        [Inject] private IWeapons _weapons;
        [Inject] private IPlayerInventory _playerInventory;
        [Inject] private Controls.IGameInputMapper _gameInputMapper;

        [SerializeField] private Image _image;
        [SerializeField] private TextMeshProUGUI _weaponName;
        [SerializeField] private TextMeshProUGUI _ammo;
        [SerializeField] private TextMeshProUGUI _key;
        [SerializeField] private Image _currentMarker;
        [SerializeField] private Gradient ammoGradient;
        [SerializeField] private NewMark _toggleMark;
        [SerializeField] private float _currentScale = 2f;
        [SerializeField] private float _scaleAnimDuration = 0.4f;

        private RadialMenu _radialMenu;
        private int _index;
        private float _keyOffset;

        private CompositeDisposable _disposables = new CompositeDisposable();

        private bool _isPicked;
        private Tween _scaleTween;

        public bool IsWeaponAvailable { get; private set; }
        public PPRHD_WPN_Base Weapon { get; private set; }
        
        protected override void Construct()
        {
            base.Construct();

            // Distance of the key label from the sector center, measured once in Construct.
            _keyOffset = _key.rectTransform.localPosition.magnitude;
        }

        public RadialMenuSector Setup
        (
            IReadOnlyReactiveProperty<int> currentSector,
            IReadOnlyReactiveProperty<int> pickedSector,
            PPRHD_weapon_type weaponType,
            int index,
            int totalCount
        )
        {
            // The true argument includes inactive parents.
            _radialMenu = GetComponentInParent<RadialMenu>(true);
            _index = index;

            Weapon = _weapons.Get(weaponType);
            // A weapon type that yields no weapon leaves the slot unavailable: half-transparent,
            // named "???", with no ammo or key.
            IsWeaponAvailable = Weapon != null;
            float iconAlpha = IsWeaponAvailable ? 1f : 0.5f;
            
            _image.color = _image.color.WithAlpha(iconAlpha);
            Sprite sprite = IsWeaponAvailable ? Weapon.Sprite : null;
            _image.sprite = sprite;
            _image.SetActive(sprite != null);

            _weaponName.alpha = iconAlpha;
            // The name text shows only when there is no sprite.
            _weaponName.SetActive(sprite == null);
            _weaponName.text = IsWeaponAvailable ? LocalizationService.Localized<PPRHD_weapon_type>(weaponType) : "???";

            _ammo.SetActive(IsWeaponAvailable);
            _key.SetActive(IsWeaponAvailable);

            if (IsWeaponAvailable)
            {
                float currentAmmo = _playerInventory.Get(Weapon.myAmmoType)?.Amount ?? 0;
                bool ammoEmpty = currentAmmo <= 0;
                // The current amount falls back to 0 when the inventory has no entry.
                float maxAmmo = _playerInventory.Get(Weapon.myAmmoType, true).MaxAmount;

                if (!Weapon.infiniteAmmo)
                {
                    _ammo.text = $"{Mathf.RoundToInt(Mathf.RoundToInt(currentAmmo))}/{Mathf.RoundToInt(maxAmmo)}";
                }
                else
                {
                    _ammo.text = "∞";
                }

                // Colors the ammo text by fill ratio. For example, 15 of 60 evaluates the gradient
                // at 0.25, and a zero maximum evaluates it at 0.
                _ammo.color = ammoGradient.Evaluate(maxAmmo > 0 ? Mathf.RoundToInt(currentAmmo) / maxAmmo : 0);

                // Slot numbers start at 0, so slot 0 shows key "1".
                _key.text = (Weapon.slotNumber + 1).ToString();
                _key.color = _key.color.WithAlpha(ammoEmpty ? 0.5f : 1f);

                Weapon.DoubleBarrelOn
                      .Skip(1) //do not force update double icon on Setup
                      .Subscribe(_ => UpdateDoubleBarrelIcon(animate: true))
                      .AddTo(_disposables);
            }
            else
            {
                MELDEVO_UI_DoubleIcon.Apply(_image, PPRHD_weapon_type.None, MELDEVO_UI_DoubleIcon.Mode.Single, false);
            }

            PositionSector(index, totalCount);
            
            // Pairwise emits only once a previous value exists, so the handler runs when the
            // hovered index changes after Setup.
            currentSector.Pairwise().Subscribe(HandleCurrentSectorIndex).AddTo(_disposables);
            // The replayed value is skipped and applied directly below without animation.
            pickedSector.Skip(1).Subscribe(picked => SetPicked(picked, animate: true)).AddTo(_disposables);
            SetPicked(pickedSector.Value, animate: false);

            return this;
        }

        private void PositionSector(int index, int totalCount)
        {
            /*      1  (index)
               6 / \ 2
              5 --- 3
                4 (totalCount)
             */

            if (totalCount == 1 && index == 1)
            {
                totalCount = 2;
            }

            float angle = 360f/totalCount;
            // Index 1 sits straight up and later indices go clockwise. With 6 sectors, index 2
            // sits at 90 − 60 = 30 degrees.
            float degrees = (90f - (angle * (index - 1))) * Mathf.Deg2Rad;

            Vector2 direction = new Vector2(Mathf.Cos(degrees), Mathf.Sin(degrees));
            direction *= _radialMenu.Radius;

            transform.DOKill();
            // Starts at 80% of the radius and tweens outward to the rim.
            transform.localPosition = 0.8f * direction;
            transform.DOLocalMove(direction, _scaleAnimDuration);
        }

        public static int GetSectorIndex(Vector3 position, int totalCount)
        {
            // Zero sectors or a zero-length direction give 0, meaning no sector.
            if (totalCount == 0 || position.sqrMagnitude < float.Epsilon)
            {
                return 0;
            }
            
            if (totalCount == 1)
            {
                totalCount = 2;
            }

            float angle = Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg;
            float shift = 360f/totalCount;
            // Rotates the angle so it runs clockwise from the top, and shifts it by half a sector
            // so each sector is centered on its direction. With 6 sectors, up-left (135°) gives 90
            // − 135 + 30 = −15, then 345, and floor(345 / 60) + 1 = 6.
            angle = 90f - angle + shift / 2f;

            if (angle < 0f)
            {
                angle += 360f;
            }

            int sector = Mathf.FloorToInt(angle / shift) + 1;

            return (sector % totalCount) == 0 ? totalCount : sector;
        }

        private void HandleCurrentSectorIndex(Pair<int> updatePair)
        {
            // Unavailable sectors never show as current, even when hovered.
            bool isCurrent = IsWeaponAvailable && updatePair.Current == _index;

            _currentMarker.SetActive(isCurrent);

            if (isCurrent)
            {
                // Drawing last keeps the enlarged sector above its neighbours.
                transform.SetAsLastSibling();
            }
            
            float scale = isCurrent ? _currentScale : 1;
            _scaleTween?.Kill();
            // SetUpdate(true) runs the tween on unscaled time, so slow motion does not slow it.
            _scaleTween = transform.DOScale(new Vector3(scale, scale, scale), _scaleAnimDuration).SetUpdate(true).SetEase(Ease.InOutCubic);

            _image.transform.DOKill();
            Vector3 rotation = isCurrent ? new Vector3(0, 0, -10) : Vector3.zero;
            _image.transform.DOLocalRotate(rotation, _scaleAnimDuration).SetUpdate(true).SetEase(Ease.InOutCubic);
        }

        private void SetPicked(int picked, bool animate)
        {
            _isPicked = IsWeaponAvailable && picked == _index;
            UpdateDoubleBarrelIcon(animate);
        }

        private void UpdateDoubleBarrelIcon(bool animate)
        {
            if (Weapon == null)
            {
                return;
            }

            bool supports = Weapon.SupportsDoubleBarrel;
            // The toggle preview shows only on the picked slot when its weapon is equipped and
            // supports a double barrel. That is the case where closing toggles instead of
            // equipping.
            bool show = _isPicked && Weapon == _weapons.EquippedWeapon && supports;
            // When the preview shows, the current double-barrel state is passed inverted, so the
            // icon shows the state closing would produce.
            MELDEVO_UI_DoubleIcon.Mode mode = MELDEVO_UI_DoubleIcon.ModeOf(Weapon.DoubleBarrelOn.Value != show,
                                                                       supports);

            MELDEVO_UI_DoubleIcon.Apply(_image, Weapon.myWeaponType, mode, animate);
            
            if (_toggleMark != null)
            {
                _toggleMark.Show(show);
            }
        }

        private void OnDisable()
        {
            // A fresh container is needed because a disposed CompositeDisposable cannot take new
            // subscriptions on the next Setup.
            _disposables?.Dispose();
            _disposables = new CompositeDisposable();

            _isPicked = false;

            if (_toggleMark != null)
            {
                _toggleMark.Show(false);
            }

            transform.DOKill();
            // Cancels the hover tweens and restores scale and tilt, so the next Setup starts from
            // rest.
            transform.localScale = Vector3.one;

            _image.transform.DOKill();
            _image.transform.localEulerAngles = Vector3.zero;
        }
    }
}
