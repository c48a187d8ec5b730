/*
 * Lazily captures a character and its weapons, pencil modes and abilities, with Character.Current
 * used when no character is given. Each list is copied on first access and reused afterwards, so
 * later changes on the character do not show up in the snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using Characters;

public class GameSnapshot
{
    private Character _character;
    private List<PPRHD_weapon_type> _weapons;
    private List<PPRHD_Pencil_mode> _pencilModes;
    private List<AbilityType> _abilities;

    public Character Character => _character ??= Character.Current;
    public List<PPRHD_weapon_type> Weapons => _weapons ??= Character.Weapons.AvailableWeapons.ToList();
    public List<PPRHD_Pencil_mode> PencilModes => _pencilModes ??= Character.Weapons.UnlockedPencilModes.ToList();
    public List<AbilityType> Abilities => _abilities ??= Character.Abilities.Abilities.ConvertAll(a => a.Type);

    public GameSnapshot(Character character = null)
    {
        _character = character;
    }
}
