// Stand-in for Syncfusion.Maui.DataSource.Extensions' ForEach on a sequence.
namespace Syncfusion.Maui.DataSource.Extensions;

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source.ToList())
            action(item);
    }
}
