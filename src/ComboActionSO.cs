using UnityEngine;

/// <summary>
/// Data only: each asset pairs one PPRHD_Combos value with its score settings.
/// </summary>
[CreateAssetMenu(fileName = "NewComboAction", menuName = "DALDELOR/Combo Action")]
public class ComboActionSO : ScriptableObject {
    public PPRHD_Combos ComboType; // Тип комбо (enum)
    public float BaseScore = 10f; // Базовый бонус за комбо
    public string ComboName = ""; // Имя комбо (для UI)
    public float BossMultiplier = 1.5f; // Множитель для боссов
}
