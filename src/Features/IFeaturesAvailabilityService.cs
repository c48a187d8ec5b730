/*
 * Queries feature availability as a value or reactive property, and changes it through
 * AffectAvailability.
 */
using UniRx;

namespace Features
{
    public interface IFeaturesAvailabilityService
    {
        IReadOnlyReactiveProperty<bool> IsAvailableRx(FeatureType feature);
        bool IsAvailable(FeatureType feature);
        void AffectAvailability(FeatureType feature, bool isAvailable);
    }
}
