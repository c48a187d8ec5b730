using System;
using UnityEngine;

namespace Saves
{
    public interface ISavable
    {
        Type SavedDataType { get; } //тип данных, в которые будет происходить сохранение объекта. Тип той сохранялки, через которую он в итоге будет сейвиться
        bool DontSave { get; }
        object Save();
        /// <summary>
        /// Data arrives untyped as object; SavedDataType names the type it holds.
        /// </summary>
        void Load(object data);
    }
}
