/*
 * Builds one on-screen entry per available weapon by cloning a hidden template item under the
 * template's parent, and keeps those entries in step with the game. Refresh runs whenever the
 * player inventory stream emits a non-null value, and again with a layout rebuild when a weapon is
 * picked up. Each rebuild disposes the previous ammo subscriptions and OnEquiped listeners through
 * one CompositeDisposable, destroys the old clones and recreates them. Equipping a weapon enlarges
 * its entry and returns every other entry to normal scale.
 */
using Extensions;
using Inventory;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

public class PPRHD_UI_WeaponSelection : BaseBehaviour
{
    [Inject] private IWeapons _weapons;
    [Inject] private IPlayerInventory _playerInventory;

    [SerializeField] private PPRHD_UI_WeaponSelectionItem weaponSelectionItem;
    [SerializeField] private RectTransform rectTransform;

    private CompositeDisposable _ammoDisposables = new();
    private readonly List<PPRHD_UI_WeaponSelectionItem> _spawnedItems = new();

    [Inject]
    protected override void Construct()
    {
        base.Construct();

        _playerInventory.Current
            .Where(inventory => inventory != null)
            .Subscribe(_ => Refresh())
            .AddTo(LifetimeDisposables);

        _weapons.OnWeaponPickedUp.AddListener(RefreshWithRebuild);
    }

    private void OnDestroy()
    {
        _weapons.OnWeaponPickedUp.RemoveListener(RefreshWithRebuild);
        _ammoDisposables?.Dispose();
    }

    private void RefreshWithRebuild()
    {
        Refresh();
        rectTransform.RebuildLayout();
    }

    public void Refresh()
    {
        // Unity's overloaded null check is true once this component has been destroyed, so Refresh
        // returns without touching destroyed UI.
        if (this == null)
            return;

        // Drops the ammo subscriptions and OnEquiped listeners of the previous build before new
        // ones are added, so listeners don't pile up across refreshes.
        _ammoDisposables?.Dispose();
        _ammoDisposables = new CompositeDisposable();
        _spawnedItems.Clear();

        var parent = weaponSelectionItem.transform.parent;
        // Walks the children backwards and skips the template, so only clones from earlier builds
        // are destroyed and the template stays available as the Instantiate source.
        for (var i = parent.childCount - 1; i >= 0; i--)
        {
            var child = parent.GetChild(i).gameObject;
            if (child != weaponSelectionItem.gameObject)
                Destroy(child);
        }

        foreach (var weaponType in _weapons.AvailableWeapons)
        {
            var weapon = _weapons.Get(weaponType);
            if (weapon == null)
                continue;
            
            var item = Instantiate(weaponSelectionItem, parent);
            item.gameObject.SetActive(true);
            _spawnedItems.Add(item);

            var wt = weaponType;
            // The delegate is held in a variable so that the same instance can be removed again
            // when _ammoDisposables is disposed.
            System.Action onEquip = () => RefreshEquipStates(wt);
            weapon.OnEquiped.AddListener(onEquip);
            _ammoDisposables.Add(Disposable.Create(() => weapon.OnEquiped.RemoveListener(onEquip)));

            item.Setup(weapon, _playerInventory, _ammoDisposables);
        }

        // The template is hidden only after cloning, and each clone was activated on its own.
        weaponSelectionItem.gameObject.SetActive(false);

        // Marks the equipped weapon straight away instead of waiting for an OnEquiped event.
        if (_weapons.EquippedWeapon != null)
            RefreshEquipStates(_weapons.EquippedWeapon.myWeaponType);
    }

    private void RefreshEquipStates(PPRHD_weapon_type equippedType)
    {
        foreach (var item in _spawnedItems)
            item.SetEquipped(item.WeaponType == equippedType);
    }
}
