/*
 * Attribute for fields and properties that carries a display height, which defaults to 48.
 */
using System;

namespace EncounterManager
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class EnemyTypePickerAttribute : Attribute
    {
        public float Height;

        public EnemyTypePickerAttribute(float height = 48f)
        {
            Height = height;
        }
    }
}
