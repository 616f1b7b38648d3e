/*
 * Plain data holder that pairs a title and an icon source with a Type and has no behavior.
 */
namespace LanvoLix
{
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
    }
}
