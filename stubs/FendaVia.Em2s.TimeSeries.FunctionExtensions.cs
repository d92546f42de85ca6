// Stand-in for the Influx host (not the real one): the integral of a series.
namespace FendaVia.Em2s.TimeSeries.FunctionExtensions;

/// <summary>Right: each stretch between two samples takes the later sample's value.</summary>
public enum IntegralOrder { Right }

public static class ScalarMathMethods
{
    /// <summary>
    /// The integral over [start, end], time in hours; the last value is held for <paramref name="hold"/> past its sample.
    /// Null when the samples do not cover [start, end].
    /// </summary>
    public static double? Integral(DateTime start, DateTime end, IEnumerable<DataSample<double>> samples, TimeSpan hold, IntegralOrder order)
    {
        var sorted = samples.OrderBy(sample => sample.Time).ToList();
        if (sorted.Count == 0 || sorted[0].Time > start || sorted[^1].Time + hold < end)
        {
            return null;
        }

        var integral = 0.0;
        for (var i = 1; i <= sorted.Count; i++)
        {
            var last = i == sorted.Count;
            var from = sorted[i - 1].Time < start ? start : sorted[i - 1].Time;
            var to = last ? sorted[i - 1].Time + hold : sorted[i].Time;
            to = to > end ? end : to;
            if (to > from)
            {
                integral += (last ? sorted[i - 1] : sorted[i]).Value * (to - from).TotalHours;
            }
        }

        return integral;
    }
}
