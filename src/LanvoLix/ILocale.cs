/*
 * Contract for reading the current locale, setting it, and getting localized strings by key.
 */
namespace LanvoLix
{
    public interface ILocale
    {
        string GetCurrent();

        void SetLocale();

        string GetLocalizedString(string key);
    }
}
