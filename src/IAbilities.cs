/*
 * Contract for the player's ability set: lookup by class or AbilityType, locking and unlocking,
 * starting and stopping, and a serializable list of per-ability saved state.
 */
using System;
using System.Collections.Generic;

public interface IAbilities
{
    IEnumerable<PPRHD_ability_base> SpawnedAbilities { get; }
    T Get<T>() where T : PPRHD_ability_base;
    PPRHD_ability_base Get(AbilityType abilityType);
    void Unlock(AbilityType abilityType);
    void Lock(AbilityType abilityType);
    bool IsUnlocked(AbilityType abilityType);
    void TryStart(AbilityType abilityType);
    void Stop(AbilityType abilityType);

    [Serializable]
    public class Serialized
    {
        public List<PPRHD_ability_base.Serialized> Abilities = new();
    }
}
