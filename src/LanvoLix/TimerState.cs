/*
 * Lifecycle states of a timer: running, paused or finished.
 */
using Newtonsoft.Json;

namespace LanvoLix
{
    public enum TimerState
    {
        Running,
        Paused,
        Finished
    }
}
