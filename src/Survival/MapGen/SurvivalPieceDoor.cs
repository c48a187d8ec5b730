/*
 * Marks a door of a piece and switches its open and closed object sets; SurvivalPiece.GetDoorCell
 * reads its position, facing and Standard to place it on the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Survival.MapGen
{
    /// <summary>
    /// Проём куска; клетку и направление по его положению и повороту находит
    /// <see cref="SurvivalPiece.GetDoorCell"/>.
    /// </summary>
    public class SurvivalPieceDoor : MonoBehaviour
    {
        [Tooltip("Индекс стандарта проёма из конфига генератора."), Min(0)]
        public int Standard;

        [Tooltip("Включаются когда проём соединён с соседом.")]
        public List<GameObject> OpenObjects = new List<GameObject>();

        [Tooltip("Включаются когда проём не нужен. Пусто = ставится заглушка стандарта из конфига.")]
        public List<GameObject> ClosedObjects = new List<GameObject>();

        /// <summary>
        /// Toggles both lists in opposite directions, so SetOpen(true) activates OpenObjects and
        /// deactivates ClosedObjects. Unassigned or destroyed entries are skipped.
        /// </summary>
        public void SetOpen(bool open)
        {
            foreach (var gameObject in OpenObjects)
            {
                if (gameObject)
                {
                    gameObject.SetActive(open);
                }
            }

            foreach (var gameObject in ClosedObjects)
            {
                if (gameObject)
                {
                    gameObject.SetActive(!open);
                }
            }
        }

        /// <summary>
        /// True once at least one closed object is assigned and alive. A list of only empty slots
        /// reads false, like an empty list, which by the field's tooltip means the config's cap is
        /// placed instead.
        /// </summary>
        public bool HasClosedObjects
        {
            get
            {
                foreach (var gameObject in ClosedObjects)
                {
                    if (gameObject)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

    }
}
