/*
 * An empty subclass of RangeEnemy that adds nothing of its own.
 */
namespace AI.Behaviours
{
    public class Shooter : RangeEnemy {
        
    }
}
