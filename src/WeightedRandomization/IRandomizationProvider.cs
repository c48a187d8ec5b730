/*
 * Source of random doubles for weighted randomization, letting the generator be swapped.
 */
namespace WeightedRandomization
{
	public interface IRandomizationProvider
	{
		double NextRandomValue();
	}
}
