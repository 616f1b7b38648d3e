/*
 * Contract for showing a rating prompt, taking no input and returning nothing.
 */
namespace LanvoLixApp.Utilities
{
    public interface IRatingService
    {
        void ShowRatingPrompt();
    }
}
