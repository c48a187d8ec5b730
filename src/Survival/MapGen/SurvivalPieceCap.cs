/*
 * Marks the cap for an unused door and stores its navmesh data: the door standard it fits, a
 * navigation mesh and a solid volume where no navmesh is built.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Survival.MapGen
{
    /// <summary>
    /// Заглушка неиспользованного проёма, ставится по стандарту проёма из конфига.
    /// </summary>
    [DisallowMultipleComponent]
    public class SurvivalPieceCap : MonoBehaviour
    {
        [Tooltip("Стандарт проёма из конфига, пишется при экспорте."), Min(0)]
        public int Standard;

        [Tooltip("Геометрия для навмеша в координатах заглушки, пишется при экспорте.")]
        public Mesh NavSource;

        [Tooltip("Сплошной объём заглушки в её координатах, навмеш внутри него не строится, пишется при экспорте.")]
        public Bounds NavBlock;

        /// <summary>
        /// NonSerialized makes this runtime-only, so it is false again whenever the object is
        /// loaded or instantiated.
        /// </summary>
        [NonSerialized]
        public bool CapFrame;
    }
}
