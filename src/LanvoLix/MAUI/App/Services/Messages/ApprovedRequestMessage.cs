/*
 * Wraps one sender object, set once in the constructor and read afterwards only through the
 * get-only Sender property.
 */
namespace LanvoLix.MAUI.App.Services.Messages
{
    public class ApprovedRequestMessage
    {
        #region Public Properties
        public object Sender { get; }

        #endregion
        #region Constructor

        public ApprovedRequestMessage(object sender)
        {
            Sender = sender;
        }

        #endregion
    }
}
