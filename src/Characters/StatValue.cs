/*
 * One level of a stat: the value it grants and the resource cost of reaching it.
 */
namespace Characters
{
    [System.Serializable]
    public struct StatValue
    {
        public float Value;
        public int Cost;
        
        public StatValue(float value, int cost, string customToken = "")
        {
            Value = value;
            Cost = cost;
        }
    }
}
