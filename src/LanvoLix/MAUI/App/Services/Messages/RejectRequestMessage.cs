/*
 * Stores a single sender reference, fixed at construction and exposed read-only through Sender to
 * whoever receives it.
 */
namespace LanvoLix.MAUI.App.Services.Messages
{
    public class RejectRequestMessage
    {
        #region Public Properties
        public object Sender { get; }
        #endregion

        #region Constructor
        public RejectRequestMessage(object sender)
        {
            Sender = sender;
        }
        #endregion
    }
}
