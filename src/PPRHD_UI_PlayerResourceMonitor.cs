/*
 * Shows one resource's amount as counter text, a slider value, or both. The amount comes from the
 * current player inventory, or from level stats for secrets. Construct subscribes to the inventory
 * stream, and each new inventory swaps the resource subscription so that amount changes trigger an
 * immediate redraw. When enabled with a resource and simpleUpdate off, a coroutine also counts the
 * displayed amount up one unit at a time, while drops snap down at once.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UniRx;
using Zenject;

/// <summary>
/// Displays the amount of resources inside of the linked user interface elements.
/// </summary>
public class PPRHD_UI_PlayerResourceMonitor : BaseBehaviour
{
    [Inject] private Inventory.IPlayerInventory _playerInventory;
    [Inject] private IGame _game;

    private Progress.LevelStats LevelStats => _game.LevelStats;

    /// <summary>
    /// Which items we are representing.
    /// </summary>
    [SerializeField, FormerlySerializedAs("item_type_to_count")]
    private PPRHD_ResourceType resouceType;

    [SerializeField] private TextMeshProUGUI counter_text;

    [SerializeField, FormerlySerializedAs("Sliderlider")] private Slider slider;

    [SerializeField]
    private bool simpleUpdate;

    /// <summary>
    /// Update the slider's max value when the resource's max changes at runtime (e.g. Otherworlder blood).
    /// </summary>
    [SerializeField, Tooltip("Update slider's max value when the resource max changes at runtime (e.g. Otherworlder blood).")]
    private bool trackMaxValue;

    private Inventory.IGameResource _resource;
    private System.IDisposable _resourceSubscription;
    private float _amount = 0;
    private Color _defaultTextColor;

    #region Util

    private float ResourceAmount
    {
        get
        {
            float amount;
            // Secrets come from the level stats, so this branch doesn't depend on the inventory
            // resource.
            if (resouceType == PPRHD_ResourceType.secrets)
                amount = LevelStats.SecretsCollected;
            else
                amount = _resource.Amount;
            return amount;
        }
    }

    private int MaxAmount
    {
        get
        {
            int amount;
            if (resouceType == PPRHD_ResourceType.secrets)
                amount = LevelStats.SecretsMax;
            else
                amount = (int)_resource.MaxAmount;
            return amount;
        }
    }

    #endregion

    [Inject]
    protected override void Construct()
    {
        // Components on this object take precedence over references set in the inspector.
        if (this.Cache(out TextMeshProUGUI localText))
        {
            counter_text = localText;
        }
        
        if (TryGetComponent(out Slider localSlider))
        {
            slider = localSlider;
        }

        if (counter_text)
        {
            _defaultTextColor = counter_text.color;
        }

        _playerInventory.Current.Subscribe(HandleCurrentInventory)
            .AddTo(LifetimeDisposables);
    }

    private void HandleCurrentInventory(Inventory.IInventory inventory)
    {
        // Drops the previous resource's subscription so only the current inventory drives redraws;
        // a null inventory or missing resource leaves nothing subscribed.
        _resourceSubscription?.Dispose();
        _resource = inventory?.Get(resouceType);
        if (_resource == null)
        {
            return;
        }

        _resourceSubscription = _resource.AmountRx.Subscribe(_ => Redraw());
        if (slider)
        {
            // The max is set once here; later changes reach the slider only through Redraw when
            // trackMaxValue is on.
            slider.maxValue = _resource.MaxAmount;
        }
    }

    void OnEnable()
    {
        // Starts only if the resource is already known at enable time; otherwise the display
        // follows the AmountRx redraws alone.
        if ((_resource != null) && !simpleUpdate)
        {
            StartCoroutine(ValUpdater());
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator ValUpdater()
    {
        while (true)
        {
            // Counts up one unit per 0.025 s (40 per second), so going from 0 to 100 takes about
            // 2.5 s, while any drop applies at once. An AmountRx redraw snaps _amount to the real
            // value and ends the count-up early.
            if (ResourceAmount > _amount)
            {
                _amount++;
            }
            else
            {
                _amount = ResourceAmount;
            }
            Redraw(false);
            yield return new WaitForSeconds(0.025f);
        }
    }

    private void Redraw(bool forceCurrentAmount = true)
    {
        if (forceCurrentAmount)
        {
            _amount = ResourceAmount;
        }
        if (counter_text)
        {
            string text = Mathf.RoundToInt(_amount).ToString();
            if (MaxAmount > 0)
            {
                text += $" / {Mathf.RoundToInt(MaxAmount)}";
            }
            counter_text.text = text;
            // Turns yellow at or above max, e.g. 5 of 5; a max of 0 omits the "/ max" part and
            // never turns yellow.
            counter_text.color = (MaxAmount > 0 && (int)_amount >= MaxAmount) ? Color.yellow : _defaultTextColor;
        }
        if (slider)
        {
            if (trackMaxValue && MaxAmount > 0)
            {
                slider.maxValue = MaxAmount;
            }
            slider.value = _amount;
        }
    }
}
