// Feature flags (Features/FeaturesAvailabilityService over its FeatureAvailabilityConfig asset).
using System.Collections.Generic;
using Features;
using UniRx;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FeaturesTests : GameTest
    {
        /// <summary>
        /// Builds a service whose only features available at start are the given ones, set straight
        /// on the config's private field.
        /// </summary>
        private FeaturesAvailabilityService Service(params FeatureType[] atStart)
        {
            var config = ScriptableObject.CreateInstance<FeatureAvailabilityConfig>();
            SetField(config, "_availableAtStart", atStart);
            return new FeaturesAvailabilityService(config);
        }

        [Fact]
        public void Service_StartsFromTheConfig_AndTellsSubscribersOfChanges()
        {
            FeaturesAvailabilityService service = Service(FeatureType.QuickSaves, FeatureType.SurvivalMode);
            Assert.True(service.IsAvailable(FeatureType.QuickSaves));
            Assert.True(service.IsAvailable(FeatureType.SurvivalMode));
            Assert.False(service.IsAvailable(FeatureType.Characters));
            Assert.False(service.IsAvailable(FeatureType.ThirdPerson));

            var seen = new List<bool>();
            using (service.IsAvailableRx(FeatureType.Characters).Subscribe(seen.Add))
            {
                service.AffectAvailability(FeatureType.Characters, true);
                service.AffectAvailability(FeatureType.Characters, true);
                service.AffectAvailability(FeatureType.QuickSaves, false);
            }
            // The first false is the value at subscription. The repeated true adds nothing, and
            // the QuickSaves change goes to another stream.
            Assert.Equal(new[] { false, true }, seen);
            Assert.True(service.IsAvailable(FeatureType.Characters));
            Assert.False(service.IsAvailable(FeatureType.QuickSaves));
            // Every call hands back the same stream, so all subscribers to one feature share it.
            Assert.Same(service.IsAvailableRx(FeatureType.Characters), service.IsAvailableRx(FeatureType.Characters));
        }
    }
}
