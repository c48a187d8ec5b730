/*
 * Configures which features are available from the start of play.
 */
using System.Collections.Generic;

namespace Features
{
    public interface IFeatureAvailabilityConfig
    {
        IEnumerable<FeatureType> AvailableAtStart { get; }
    }
}
