/*
 * Holds the list of features that are available at the start, set in the Unity inspector and read
 * through IFeatureAvailabilityConfig.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Features
{
    [CreateAssetMenu(menuName = "DALDELOR/Data/FeatureAvailabilityConfig", fileName = "FeatureAvailabilityConfig")]
    public class FeatureAvailabilityConfig : ScriptableObject, IFeatureAvailabilityConfig
    {
        [SerializeField] private FeatureType[] _availableAtStart;

        public IEnumerable<FeatureType> AvailableAtStart => _availableAtStart;
    }
}
