/*
 * Spawns one instance of each injected ability prefab under the player, initialises them all, and
 * serves IAbilities by searching that spawned list. Abilities are split into async and non-async
 * sets, and only the non-async ones count for AnyAbilityIsRunning and CurrentAbility. Saved data
 * lists the unlocked abilities and is read when level initialization reaches StartingLevel; saving
 * is skipped until that load has happened.
 */
using System.Collections.Generic;
using System.Linq;
using Progress;
using StateMachine;
using UniRx;
using UnityEngine;
using Zenject;
using StateMachine.States;
using DALDELOR.Scripts.ToolsEngine;

public class PPRHD_player_ability_manager : Singleton<PPRHD_player_ability_manager>, IAbilities
{
    [Inject]
    private List<PPRHD_ability_base> _allAbilities = new();

    [SerializeField]
    private List<PPRHD_ability_base> _spawnedAbilities = new();

    [Inject] private IGameProgress _gameProgress;
    [Inject] private IGameStateMachine _gameStateMachine;

    /// <summary>
    /// Set by OnLoad. Until then OnSave writes nothing, so a save made before loading cannot
    /// replace stored progress.
    /// </summary>
    private bool _isLoaded;

    private List<PPRHD_ability_base> _asyncAbilities = new();
    private List<PPRHD_ability_base> _nonAsyncAbilities = new();
    
    public bool AnyAbilityIsRunning => _nonAsyncAbilities.Any(a => a.IsAbilityRunning);
    /// <summary>
    /// Checks every spawned ability, async ones included.
    /// </summary>
    public bool AnyAbilityHidingWeaponIsRuning => _spawnedAbilities.Any(a => a.hideWeapon && a.IsAbilityRunning);
    public PPRHD_ability_base CurrentAbility => _nonAsyncAbilities.FirstOrDefault(a => a.IsAbilityRunning);
    public IEnumerable<PPRHD_ability_base> SpawnedAbilities => _spawnedAbilities;

    protected override void Construct()
    {
        base.Construct();
        
        _gameProgress.SubscribeOnSave(OnSave).AddTo(this);
        _gameStateMachine.InitializationSubState
            .Where(s => s == LevelInitializationSubState.StartingLevel)
            .Subscribe(_ => OnLoad()).AddTo(this);
        
        var playerTransform = PPRHD_player_locomotion_rb.Instance.transform;
        foreach (var ability in _allAbilities)
        {
            // Every ability is spawned before any is initialised, and the async split is taken
            // after InitAbility has run on all of them.
            var spawnedAbility = Instantiate(ability, ability.transform.position, null, playerTransform);
            _spawnedAbilities.Add(spawnedAbility);
        }

        foreach (var spawnedAbility in _spawnedAbilities)
        {
            spawnedAbility.InitAbility();
        }
        
        _asyncAbilities = _spawnedAbilities.Where(a => a.asyncAbility).ToList();
        _nonAsyncAbilities = _spawnedAbilities.Where(a => !a.asyncAbility).ToList();
    }


    private void OnSave()
    {
        if (!_isLoaded) return;
        
        var serializedAbilities = new IAbilities.Serialized
        {
            Abilities = _spawnedAbilities
                .Where(a => a.IsUnlocked)
                .Select(a => a.Serialize()).ToList(),
        };
        _gameProgress.SetData(serializedAbilities);
    }

    private void OnLoad()
    {
        _isLoaded = true;
        
        var serializedAbilities = _gameProgress.GetData<IAbilities.Serialized>()?.Abilities;
        if (serializedAbilities == null) return;

        foreach (var serializedAbility in serializedAbilities)
        {
            // Saved entries are matched by Type, and entries with no spawned ability are skipped.
            // If two spawned abilities share a type, the first one gets the data.
            var ability = _spawnedAbilities.Find(a => a.Type == serializedAbility.Type);
            ability?.Deserialize(serializedAbility);
        }
    }
    
    public T Get<T>() where T : PPRHD_ability_base
    {
        // Returns the first spawned ability assignable to T, or null.
        foreach (var spawnedAbility in _spawnedAbilities)
        {
            if (spawnedAbility is T t) return t;
        }

        return null;
    }

    public PPRHD_ability_base Get(AbilityType abilityType)
    {
        foreach (var spawnedAbility in _spawnedAbilities)
        {
            if (spawnedAbility.Type == abilityType) return spawnedAbility;
        }

        return null;
    }

    public void Unlock(AbilityType abilityType)
    {
        // Unlocking Heal also unlocks its lore node.
        if (abilityType == AbilityType.Heal)
        {
            Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_healing_ability");
        }
        Get(abilityType)?.UnlockLockAbility(true);
        // Saves right away, subject to the loaded check in OnSave.
        OnSave();
    }

    public void Lock(AbilityType abilityType)
    {
        Get(abilityType)?.UnlockLockAbility(false);
        OnSave();
    }

    public bool IsUnlocked(AbilityType abilityType)
    {
        // Unknown types read as locked.
        return Get(abilityType)?.IsUnlocked ?? false;
    }

    public void TryStart(AbilityType abilityType)
    {
        Get(abilityType)?.TryStartAbility();
    }

    public void Stop(AbilityType abilityType)
    {
        Get(abilityType)?.StopAbility();
    }

    public void StopAllOnDeath()
    {
        foreach (var ability in _spawnedAbilities)
        {
            // Each ability is stopped inside its own try, so one failure is logged and the rest
            // still stop.
            try
            {
                ability.StopOnDeath();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
