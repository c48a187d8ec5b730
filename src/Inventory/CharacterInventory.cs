using System;
using UnityEngine;

namespace Inventory
{
    /// <summary>
    /// Serializable inventory type that adds nothing to BaseInventory.
    /// </summary>
    [Serializable]
    public class CharacterInventory : BaseInventory
    {
    }
}
