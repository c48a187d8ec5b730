/*
 * Extension helpers that read and change stats of the current character and map weapons to their
 * akimbo and secondary-fire stats. The plain readers go through GetStat on Character.Current and
 * fall back to neutral values when the stat is missing. The akimbo and Fire2 mappings pick a stat
 * by weapon and game mode, and the unlock checks combine that choice with the stat's level.
 */
namespace Characters.Stats
{
    public static class StatExtensions
    {
        /// <summary>
        /// A missing stat reads as value 1, level 0 and not available; for IsAvailable the
        /// null-conditional yields null, which never equals Available.
        /// </summary>
        public static float Value(this StatType statType) => statType.GetStat()?.Value ?? 1;
        public static int Level(this StatType statType) => statType.GetStat()?.Level.Value ?? 0;
        public static bool IsAvailable(this StatType statType) => statType.GetStat()?.State.Value == StatState.Available;
        public static CharacterStat GetStat(this StatType statType) => Character.Current.GetStat(statType);
        /// <summary>
        /// Does nothing when the stat is missing, and the result of TryUpgrade is discarded.
        /// </summary>
        public static void UpgradeStat(this StatType statType) => statType.GetStat()?.TryUpgrade();

        /// <summary>
        /// Each listed weapon has one stat code for Survival and another for every other mode;
        /// unlisted weapons, including None, give StatType.None.
        /// </summary>
        public static StatType AkimboStat(this PPRHD_weapon_type weaponType, GameMode mode)
        {
            var survival = mode == GameMode.Survival;
            return weaponType switch
            {
                PPRHD_weapon_type.Pistol =>      (StatType) (survival ? 777101 : 322101),
                PPRHD_weapon_type.Shotgun =>     (StatType) (survival ? 777102 : 322102),
                PPRHD_weapon_type.MachineGun =>  (StatType) (survival ? 777103 : 322103),
                PPRHD_weapon_type.RailGun =>     (StatType) (survival ? 777104 : 322104),
                PPRHD_weapon_type.RocketLauncher =>    (StatType) (survival ? 777105 : 322105),
                PPRHD_weapon_type.Nuke =>        (StatType) (survival ? 777106 : 322106),
                _ => StatType.None
            };
        }

        /// <summary>
        /// Reverse lookup by name: the normal perk and the Survival variant both map to the same
        /// weapon, and anything else maps to None.
        /// </summary>
        public static PPRHD_weapon_type AkimboWeapon(this StatType statType)
        {
            return statType switch
            {
                StatType.Weapon_Pistol_Akimbo_Perk     or StatType.Survival_Pistol_Akimbo =>     PPRHD_weapon_type.Pistol,
                StatType.Weapon_Shotgun_Akimbo_Perk    or StatType.Survival_Shotgun_Akimbo =>    PPRHD_weapon_type.Shotgun,
                StatType.Weapon_Machinegun_Akimbo_Perk or StatType.Survival_Machinegun_Akimbo => PPRHD_weapon_type.MachineGun,
                StatType.Weapon_Railgun_Akimbo_Perk    or StatType.Survival_Railgun_Akimbo =>    PPRHD_weapon_type.RailGun,
                StatType.Weapon_Rocket_Akimbo_Perk     or StatType.Survival_Rocket_Akimbo =>     PPRHD_weapon_type.RocketLauncher,
                StatType.Weapon_Nuke_Akimbo_Perk       or StatType.Survival_Nuke_Akimbo =>       PPRHD_weapon_type.Nuke,
                _ => PPRHD_weapon_type.None
            };
        }

        public static bool IsAkimbo(this StatType statType) => statType.AkimboWeapon() != PPRHD_weapon_type.None;

        /// <summary>
        /// False without a current character, for weapons with no akimbo stat, and when the stat is
        /// missing, because the lifted comparison null &gt; 0 is false; only level 1 or higher
        /// counts as unlocked.
        /// </summary>
        public static bool IsAkimboUnlocked(this PPRHD_weapon_type weaponType)
        {
            var ch = Character.Current;
            if (ch == null) return false;
            var stat = weaponType.AkimboStat(ch.GameMode);
            return stat != StatType.None && ch.GetStat(stat, false)?.Level.Value > 0;
        }

        public static CharacterStat AkimboCharacterStat(this PPRHD_weapon_type weaponType)
        {
            var ch = Character.Current;
            if (ch == null) return null;
            var stat = weaponType.AkimboStat(ch.GameMode);
            return stat != StatType.None ? ch.GetStat(stat) : null;
        }
        
        /// <summary>
        /// Only the two rocket secondary-fire stats map to a weapon; every other stat gives None.
        /// </summary>
        public static PPRHD_weapon_type Fire2Weapon(this StatType statType)
        {
            return statType switch
            {
                StatType.Weapon_Rocket_Fire2_Perk 
                    or StatType.Survival_Rocket_Fire2 =>     PPRHD_weapon_type.RocketLauncher,
                _ => PPRHD_weapon_type.None
            };
        }
        
        /// <summary>
        /// The pistol gets the same stat in every mode, the rocket launcher one code for Survival
        /// and another otherwise, and all other weapons get None.
        /// </summary>
        public static StatType Fire2Stat(this PPRHD_weapon_type weaponType, GameMode mode)
        {
            var survival = mode == GameMode.Survival;
            return weaponType switch
            {
                PPRHD_weapon_type.Pistol =>      StatType.Weapon_Pistol_Fire2_Perk,
                PPRHD_weapon_type.RocketLauncher =>    (StatType) (survival ? 777205 : 322005),
                _ => StatType.None
            };
        }

        /// <summary>
        /// No None check is needed because the rocket launcher always yields a stat; a missing stat
        /// or level 0 gives false.
        /// </summary>
        public static bool IsRocketFlameUnlocked()
        {
            var ch = Character.Current;
            if (ch == null) return false;
            const PPRHD_weapon_type weaponType = PPRHD_weapon_type.RocketLauncher;
            var stat = weaponType.Fire2Stat(ch.GameMode);
            return ch.GetStat(stat, false)?.Level.Value > 0;
        }
    }
}
