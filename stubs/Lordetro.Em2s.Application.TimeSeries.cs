// Stand-in for the Influx host (not the real one): the compute dispatcher and the tracker's change sets.
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.TimeSeries;

public interface IComputeDispatcher : IDisposable
{
    void AppendObservedCompute(IList<DataSample<double>> samples, ScalarTimeSeries timeSeries);
    void AppendForecastCompute(IList<DataSample<double>> samples, DateTime forecastTime, ScalarTimeSeries timeSeries);
}

public record DispatchedCompute(ScalarTimeSeries TimeSeries, DateTime? ForecastTime, IList<DataSample<double>> Samples);

/// <summary>Keeps what a task hands on, for the host to show.</summary>
public sealed class ComputeDispatcher(string name) : IComputeDispatcher
{
    public string Name => name;
    public List<DispatchedCompute> Computes { get; } = new();

    public void AppendObservedCompute(IList<DataSample<double>> samples, ScalarTimeSeries timeSeries)
        => Computes.Add(new DispatchedCompute(timeSeries, null, samples));

    public void AppendForecastCompute(IList<DataSample<double>> samples, DateTime forecastTime, ScalarTimeSeries timeSeries)
        => Computes.Add(new DispatchedCompute(timeSeries, forecastTime, samples));

    public void Dispose() { }
}

public sealed class TimeSeriesChange(TimeSeriesBase timeSeries, IntervalTime interval)
{
    public TimeSeriesBase TimeSeries => timeSeries;
    public IntervalTime Interval => interval;
}

public record TimeSeriesTrackerChangeSet(Guid Id, IReadOnlyList<TimeSeriesChange> Changes);

public static class TimeSeriesTrackerChangeSetHelper
{
    /// <summary>The interval from the earliest change start to the latest change end.</summary>
    public static Task<IntervalTime> GetExtendedComputeIntervalTimeAsync(TimeSeriesTrackerChangeSet changeSet,
        ITimeService timeService, CancellationToken cancellationToken)
        => Task.FromResult(new IntervalTime(changeSet.Changes.Min(change => change.Interval.Start),
            changeSet.Changes.Max(change => change.Interval.End)));
}
