/*
 * Helpers that relate game keys to movement axes. Each of the four movement keys maps to a
 * vertical or horizontal axis and to a pole, so a key and an axis value can be compared by
 * direction.
 */
using Rewired;

namespace Controls
{
    public static class GameKeyExtensions
    {
        public static GameAxis GetKeyAxis(this GameKey key)
        {
            switch (key)
            {
                case GameKey.MovementForward:
                case GameKey.MovementBackward:
                    return GameAxis.MovementVertical;
                
                case GameKey.MovementLeft:
                case GameKey.MovementRight:
                    return GameAxis.MovementHorizontal;
                
                default:
                    return GameAxis.None;
            }
        }
        
        /// <summary>
        /// Movement keys report their axis name, so forward and backward both give
        /// MovementVertical; any other key gives its own enum name.
        /// </summary>
        public static string GetKeyName(this GameKey key)
        {
            return key.GetKeyAxis() switch
            {
                GameAxis.None => key.ToString(),
                _ => key.GetKeyAxis().ToString()
            };
        }

        /// <summary>
        /// Backward and left are negative; every other key, non-movement keys included, is
        /// positive.
        /// </summary>
        public static Pole GetKeyAxisContribution(this GameKey key)
        {
            switch (key)
            {
                case GameKey.MovementBackward:
                case GameKey.MovementLeft:
                    return Pole.Negative;
                    
                default:
                    return Pole.Positive;
            }
            
        }

        /// <summary>
        /// Zero counts as positive.
        /// </summary>
        public static Pole GetAxisValueContribution(this float value)
        {
            if (value >= 0)
            {
                return Pole.Positive;
            }
            
            return Pole.Negative;
        }
    }
}
