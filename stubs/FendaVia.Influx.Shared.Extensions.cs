// Stand-in for the Influx host (not the real one): small shared extensions.
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Shared.Extensions;

public static class SharedExtensions
{
    public static DateTime Max(this DateTime time, DateTime other) => time > other ? time : other;

    public static DateTime Min(this DateTime time, DateTime other) => time < other ? time : other;

    public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source) => source.ToList().AsReadOnly();
}
