using System;
using UnityEngine;

//Used for supplying multiple materials and see what material type has been hit
//Usually appear on decals or other effects which should react on different surface like bullethole decals, footstep effects, etc.
public class MaterialType : MonoBehaviour
{
    public MaterialTypeEnum TypeOfMaterial;

    [Serializable]
    public enum MaterialTypeEnum
    {
        /// <summary>
        /// Unity saves enum fields as integers, so reordering or inserting names changes what
        /// existing objects hold.
        /// </summary>
        Plaster, //0
        Metall, //1
        Folliage, //2
        Rock, //3
        Wood, //4
        Brick, //5
        Concrete, //6
        Dirt, //7
        Glass, //8
        Water //9
    }
}
