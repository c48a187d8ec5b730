using UnityEngine;

namespace Survival.MapGen
{
    /// Вариант раскладки внутри SurvivalComposition. Дети — что угодно, в том числе
    /// фигурки-листья без вариантов и вложенные раскладки.
    [DisallowMultipleComponent]
    public class SurvivalCompositionVariant : MonoBehaviour
    {
        /// <summary>
        /// This is null when the parent has no SurvivalComposition.
        /// </summary>
        public SurvivalComposition Composition =>
            transform.parent ? transform.parent.GetComponent<SurvivalComposition>() : null;

        /// <summary>
        /// Min(0) only limits the inspector; PickIndex clamps negative weights itself.
        /// </summary>
        [Tooltip("Чем больше, тем чаще выпадает. При всех весах 0 варианты равны.")]
        [Min(0)]
        public int Weight = 10;

        [Tooltip("Геометрия варианта для навмеша в его координатах, без вложенных композиций. Пишется при экспорте.")]
        public Mesh NavSource;
    }
}
