/*
 * Contract for launching an in-app review through one method.
 */
namespace LanvoLixApp.Utilities
{
    public interface IInAppReview
    {
        void LaunchReview();
    }
}
