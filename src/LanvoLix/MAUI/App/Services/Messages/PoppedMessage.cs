/*
 * Carries one read-only KeepDates flag, which stays false unless the constructor is explicitly
 * given true.
 */
namespace LanvoLix.MAUI.App.Services.Messages
{
    public class PoppedMessage
    {
        #region Public Properties
        public bool KeepDates { get; }
        #endregion

        #region Constructor
        public PoppedMessage(bool keepDates = false)
        {
            KeepDates = keepDates;
        }

        #endregion

    }
}
