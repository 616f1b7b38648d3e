/*
 * Holds one timer state shared across threads, starting as Finished; reads and writes take the
 * same lock, so a read always sees a complete update.
 */
namespace LanvoLix
{
    public class GlobalTimerState
    {
        private readonly object _Lock = new object();
        private TimerState _State = TimerState.Finished;

        public TimerState GetState()
        {
            lock (_Lock)
            {
                return _State;
            }
        }

        public void UpdateState(TimerState state)
        {
            lock (_Lock)
            {
                _State = state;
            }
        }
    }
}
