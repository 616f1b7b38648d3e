/*
 * Shared font size constants, from 10 for Micro up to 20 for Large.
 */
namespace LanvoLixApp.Utilities
{
    public static class FontSizes
    {
        public const double Micro = 10;
        public const double Small = 14;
        public const double Medium = 16;
        public const double Large = 20;
    }
}
