using UnityEngine;

namespace Survival.MapGen
{
    /// <summary>
    /// Точка появления игрока в куске карты.
    /// </summary>
    public class SurvivalPiecePlayerStart : MonoBehaviour
    {
    }
}
