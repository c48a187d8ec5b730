/*
 * Serializable pair binding a firearm event to a firearm action.
 */
namespace DALDELOR.Scripts.Firearms
{
    [System.Serializable]
    public struct FirearmEventAction
    {
        public FirearmEvent Event;
        public DALDELOR.Scripts.Firearms.FirearmAction Action;
    }
}
