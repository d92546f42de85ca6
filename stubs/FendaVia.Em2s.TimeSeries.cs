// Stand-in for the Influx host (not the real one): the in-memory time-series store.
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Shared.Influx;
using FendaVia.Influx.Shared.Influx.TimeSeries;

namespace FendaVia.Em2s.TimeSeries;

public sealed class DataSampleStatus
{
    public static readonly DataSampleStatus Missing = new(0, nameof(Missing));
    public static readonly DataSampleStatus Estimated = new(1, nameof(Estimated));
    public static readonly DataSampleStatus Valid = new(2, nameof(Valid));
    private static readonly DataSampleStatus[] All = { Missing, Estimated, Valid };
    private readonly string name;

    private DataSampleStatus(int priority, string name)
    {
        Priority = priority;
        this.name = name;
    }

    public int Priority { get; }

    public static DataSampleStatus FromPriority(int priority) => All.Single(status => status.Priority == priority);

    public override string ToString() => name;
}

public record DataSample<T>(DateTime Time, T Value, DataSampleStatus Status)
{
    public DataSample<T> DuplicateWithStatus(DataSampleStatus status) => this with { Status = status };
}

public record Forecast(DateTime Time);

public record ForecastDataSamples<T>(Forecast Forecast, IList<DataSample<T>> DataSamples);

public record IntervalTime(DateTime? Start, DateTime? End);

public record TimeSeriesDataSamples<T>(TimeSeriesBase<T> TimeSeries, IEnumerable<DataSample<T>> DataSamples);

public static class DateTimeRounding
{
    public static DateTime RoundDate(this DateTime time, TimeSpan step)
        => new(time.Ticks / step.Ticks * step.Ticks, time.Kind);

    public static DateTime RoundDateToUpper(this DateTime time, TimeSpan step)
        => new((time.Ticks + step.Ticks - 1) / step.Ticks * step.Ticks, time.Kind);
}

public abstract class TimeSeriesBase
{
    /// <summary>Raised on every save or delete, with the interval it touched.</summary>
    public event Action<IntervalTime> Changed;

    protected void OnChanged(DateTime start, DateTime end) => Changed?.Invoke(new IntervalTime(start, end));
}

public class TimeSeriesBase<T> : TimeSeriesBase
{
    private readonly SortedList<DateTime, DataSample<T>> samples = new();
    private readonly SortedList<DateTime, SortedList<DateTime, DataSample<T>>> forecasts = new();

    public IEnumerable<DataSample<T>> DataSamples => samples.Values;

    public IEnumerable<ForecastDataSamples<T>> Forecasts
        => forecasts.Select(forecast => new ForecastDataSamples<T>(new Forecast(forecast.Key), forecast.Value.Values.ToList()));

    public DateTime? LastDataSampleTime => samples.Count == 0 ? null : samples.Keys[^1];

    /// <summary>The samples in [start, end], preceded by the last valid one before start.</summary>
    public Task<DataSample<T>[]> GetDataSamplesWithPreviousValidAsync(DateTime start, DateTime end, CancellationToken cancellationToken)
    {
        var previous = samples.Values.LastOrDefault(sample => sample.Time < start && sample.IsValidAndNotMissing());
        var inside = samples.Values.Where(sample => sample.Time >= start && sample.Time <= end);
        return Task.FromResult((previous == null ? inside : inside.Prepend(previous)).ToArray());
    }

    public Task SaveDataSamplesAsync(IEnumerable<DataSample<T>> toSave, CancellationToken cancellationToken = default)
    {
        Save(samples, toSave.ToList(), null);
        return Task.CompletedTask;
    }

    public Task DeleteDataSamplesAsync(DataSamplesDeletionCriteria criteria, CancellationToken cancellationToken = default)
    {
        foreach (var time in samples.Keys.Where(time => time >= criteria.Start && time <= criteria.End).ToList())
        {
            samples.Remove(time);
        }

        OnChanged(criteria.Start, criteria.End);
        return Task.CompletedTask;
    }

    public Task SaveForecastDataSamplesAsync(ForecastDataSamples<T> forecast, CancellationToken cancellationToken = default)
    {
        var time = forecast.Forecast.Time;
        if (!forecasts.TryGetValue(time, out var forecastSamples))
        {
            forecasts[time] = forecastSamples = new SortedList<DateTime, DataSample<T>>();
        }

        Save(forecastSamples, forecast.DataSamples.ToList(), time);
        return Task.CompletedTask;
    }

    public IEnumerable<DateTime> GetAllForecastTimes(DateTime start, DateTime end)
        => forecasts.Keys.Where(time => time >= start && time <= end).ToList();

    /// <summary>The forecast of the query's time, with its samples in the query's interval; null when there is none.</summary>
    public Task<ForecastDataSamples<T>> GetForecastDataSamplesAsync(TimeSeriesForecastDataIntervalQuery query)
    {
        if (!forecasts.TryGetValue(query.ForecastTime, out var forecastSamples))
        {
            return Task.FromResult<ForecastDataSamples<T>>(null);
        }

        var inside = forecastSamples.Values.Where(sample => sample.Time >= query.Interval.Start && sample.Time <= query.Interval.End);
        return Task.FromResult(new ForecastDataSamples<T>(new Forecast(query.ForecastTime), inside.ToList()));
    }

    private void Save(SortedList<DateTime, DataSample<T>> target, List<DataSample<T>> toSave, DateTime? forecastTime)
    {
        if (toSave.Count == 0)
        {
            return;
        }

        foreach (var sample in toSave)
        {
            target[sample.Time] = sample;
        }

        var start = toSave.Min(sample => sample.Time);
        OnChanged(forecastTime < start ? forecastTime.Value : start, toSave.Max(sample => sample.Time));
    }
}

public class ScalarTimeSeries(string name = null) : TimeSeriesBase<double>
{
    public string Name => name;
    public string Source { get; private set; }
    public StandardQuantity Quantity { get; private set; }

    public ScalarTimeSeries AssignModelSourceIfNotConfigured()
    {
        Source ??= "Model";
        return this;
    }

    public ScalarTimeSeries AssignStandardQuantityIfNotConfigured(StandardQuantity quantity)
    {
        Quantity ??= quantity;
        return this;
    }
}

/// <summary>Sums several series: at each time where one has a sample, from startLimit on, the latest value of each.</summary>
public class DataSamplesSumAggregator
{
    public Task<IEnumerable<DataSample<double>>> AggregateSamplesAsync(IEnumerable<TimeSeriesDataSamples<double>> allSamples,
        DateTime startLimit, CancellationToken cancellationToken)
    {
        var series = allSamples.Select(samples => samples.DataSamples.OrderBy(sample => sample.Time).ToList()).ToList();
        var times = series.SelectMany(samples => samples).Select(sample => sample.Time)
            .Where(time => time >= startLimit).Distinct().Order();
        var result = new List<DataSample<double>>();
        foreach (var time in times)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var held = series.Select(samples => samples.LastOrDefault(sample => sample.Time <= time))
                .Where(sample => sample != null).ToList();
            result.Add(new DataSample<double>(time, held.Sum(sample => sample.Value),
                DataSampleStatus.FromPriority(held.Min(sample => sample.Status.Priority))));
        }

        return Task.FromResult<IEnumerable<DataSample<double>>>(result);
    }
}
