/*
 * Holds one reactive on/off flag per feature type and lets callers read it, watch it or change it.
 * The constructor visits each FeatureType value and sets its flag from whether the config's start
 * list contains it. All reads and writes go through GetOrCreateFlag, so every feature gets exactly
 * one shared flag, and subscribers keep seeing later changes.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Features
{
    public class FeaturesAvailabilityService : IFeaturesAvailabilityService
    {
        private readonly Dictionary<FeatureType, ReactiveProperty<bool>> _features = new();

        public FeaturesAvailabilityService(IFeatureAvailabilityConfig config)
        {
            foreach (var featureType in EnumTools.GetValues<FeatureType>())
            {
                bool isAvailableAtStart = config.AvailableAtStart.Contains(featureType);
                AffectAvailability(featureType, isAvailableAtStart);
            }
        }

        public IReadOnlyReactiveProperty<bool> IsAvailableRx(FeatureType feature)
        {
            return GetOrCreateFlag(feature);
        }

        public bool IsAvailable(FeatureType feature)
        {
            return IsAvailableRx(feature).Value;
        }

        public void AffectAvailability(FeatureType feature, bool isAvailable)
        {
            var flag = GetOrCreateFlag(feature);
            if (flag.Value == isAvailable)
                return;

            flag.Value = isAvailable;
        }

        private ReactiveProperty<bool> GetOrCreateFlag(FeatureType feature)
        {
            if (_features.TryGetValue(feature, out var flag))
                return flag;

            // A flag made here starts as true. The constructor then sets it to false for features
            // missing from the start list, so only features it did not visit keep this default.
            flag = new ReactiveProperty<bool>(true);
            _features.Add(feature, flag);
            return flag;
        }
    }
}
