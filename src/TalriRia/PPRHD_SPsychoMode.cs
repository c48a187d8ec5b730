/*
 * Modes: start, stop, timed, single switch, or fast single switch.
 */
namespace TalriRia
{
    public enum PPRHD_SPsychoMode
    {
        Start,
        Stop,
        Timed,
        SingleSwitch,
        SingleSwitchFast
    }
}
