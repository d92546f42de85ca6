// Stand-in for the Influx host (not the real one): sample helpers.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.TimeSeries.FunctionExtensions;

namespace FendaVia.Influx.Shared.Influx.TimeSeries;

public record RawDataSampleBuilder<T>(DateTime Time, T Value)
{
    public DataSample<T> WithStatus(DataSampleStatus status) => new(Time, Value, status);
}

public static class InfluxDataSampleHelper
{
    public static RawDataSampleBuilder<T> CreateRawBuilder<T>(DateTime time, T value) => new(time, value);

    public static bool IsValidAndNotMissing<T>(this DataSample<T> sample) => sample.Status != DataSampleStatus.Missing;

    /// <summary>One sample a step, at the step's start, from the samples in [step start, step end); none for an empty step.</summary>
    public static IEnumerable<DataSample<double>> AggregateDataSamples(DateTime start, DateTime end, TimeSpan step,
        AggregationFunction function, IEnumerable<DataSample<double>> samples, CancellationToken cancellationToken)
    {
        var result = new List<DataSample<double>>();
        foreach (var interval in ComputePeriod.Create(start, end, step).Intervals)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var inside = samples.Where(sample => sample.Time >= interval.StartTime && sample.Time < interval.EndTime).ToList();
            if (inside.Count > 0)
            {
                result.Add(new DataSample<double>(interval.StartTime, inside.Max(sample => sample.Value), DataSampleStatus.Valid));
            }
        }

        return result;
    }
}
