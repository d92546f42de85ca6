/*
 * Computes volumes for model flows. It produces one estimated observed-volume sample for the
 * hourly interval in which measured data stops, plus an hourly aggregated series for each
 * forecast. ComputeAsync first finds the last measured time, from the area's measured flow series
 * and the corresponding observed result. It locates the hourly interval of Start to End that
 * contains that time and fills the rest of the interval from the latest forecast issued after it,
 * then integrates. Next it aggregates each non-empty forecast into hourly maxima, from its issue
 * time rounded up to the hour to an end bounded by the horizon.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries.FunctionExtensions;
using FendaVia.Influx.AreaHydraulicIndicators.Compute;
using FendaVia.Influx.Shared.Extensions;
using FendaVia.Influx.Shared.Influx.TimeSeries;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.TimeSeries.FunctionExtensions;

namespace FendaVia.Influx.AreaHydraulicIndicators;

internal class HydraulicVolumeModelComputer : HydraulicVolumeComputerBase
{
    private readonly TimeSpan forecastHorizon;
    /// <summary>
    /// Maps a model flow type to its measured counterpart so the measured flow series' tag can be
    /// looked up; any other result type throws at lookup.
    /// </summary>
    private readonly Dictionary<string, string> modelFlowTypeToFlowObservedType = new Dictionary<string, string>
    {
        { HydraulicSeriesTask.InflowModelType, HydraulicSeriesTask.InflowType },
        { HydraulicSeriesTask.OutflowModelType, HydraulicSeriesTask.OutflowType }
    };

    public HydraulicVolumeModelComputer(TimeSpan forecastHorizon)
    {
        this.forecastHorizon = forecastHorizon;
    }

    public async Task<HydraulicForecastComputeResult> ComputeAsync(HydraulicForecastComputeResult result, HydraulicObservedComputeResult corresponding, string resultType, CancellationToken cancellationToken)
    {
        result.IsNotNull();
        resultType.IsNotNullOrWhiteSpace();
        var observedSamples = ComputeObservedVolumeToComplete(result, corresponding);
        var forecastDataSamples = await ComputeForecastAsync(result.ForecastDataSamples).ConfigureAwait(false);

        return new HydraulicForecastComputeResult(result.Area, resultType, result.Start, result.End, observedSamples, forecastDataSamples);
    }

    #region Compute Observed volume to complete
    private IEnumerable<DataSample<double>> ComputeObservedVolumeToComplete(HydraulicForecastComputeResult result, HydraulicComputeResultBase correspondingResult)
    {
        // If neither source has data this stays MinValue, which no interval can contain, so the
        // result is empty.
        var lastTimeOfCorrespondingObserved = DateTime.MinValue;

        var sourceObservedTagName = HydraulicFlowComputeResultSaver.GetTagFromComputationType(modelFlowTypeToFlowObservedType[result.Type]);
        var sourceObservedTimeSeriesOfFlow = result.Area.GetAttachedScalarTimeSeries(sourceObservedTagName);
        if (sourceObservedTimeSeriesOfFlow != null)
        {
            if (sourceObservedTimeSeriesOfFlow.LastDataSampleTime.HasValue)
            {
                lastTimeOfCorrespondingObserved = sourceObservedTimeSeriesOfFlow.LastDataSampleTime.Value;
            }
        }

        // Takes the later of the series' last sample time and the corresponding result's latest
        // sample time.
        if (correspondingResult != null && correspondingResult.Samples.Any())
        {
            lastTimeOfCorrespondingObserved = lastTimeOfCorrespondingObserved.Max(correspondingResult.Samples.Max(sample => sample.Time));
        }

        var intervals = ComputePeriod.Create(result.Start, result.End, TimeSpan.FromHours(1)).Intervals;
        // Bounds are strict. With hourly intervals from 10:00, a last time of 10:20 selects 10:00
        // to 11:00, while exactly 10:00 selects none and returns empty.
        var correspondingInterval = GetCorrespondingIntervalForDate(intervals, lastTimeOfCorrespondingObserved);
        if (!correspondingInterval.HasValue)
        {
            return Enumerable.Empty<DataSample<double>>();
        }

        // Picks the latest forecast issued after the last measured time and before the interval
        // end. Example: forecasts at 10:10 and 10:40, last time 10:20 and end 11:00 pick 10:40.
        var lastForecast = result.ForecastDataSamples
            .Where(forecast => forecast.Forecast.Time < correspondingInterval.Value.EndTime
                        && forecast.Forecast.Time > lastTimeOfCorrespondingObserved)
            .OrderBy(forecast => forecast.Forecast.Time)
            .LastOrDefault();
        if (lastForecast == null)
        {
            return Enumerable.Empty<DataSample<double>>();
        }

        var observedSample = ComputeObservedVolume(correspondingResult, lastForecast, lastTimeOfCorrespondingObserved, correspondingInterval.Value);
        if (observedSample == null)
        {
            return Enumerable.Empty<DataSample<double>>();
        }

        return new List<DataSample<double>>() { observedSample };
    }
    #endregion

    #region Compute volume forecast
    private async Task<IEnumerable<ForecastDataSamples<double>>> ComputeForecastAsync(IEnumerable<ForecastDataSamples<double>> forecasts)
    {
        var forecastsComputed = new List<ForecastDataSamples<double>>();

        // Forecasts with no samples are skipped, which also keeps Max in
        // GetComputeEndTimeForForecast off an empty list.
        foreach (var forecast in forecasts)
        {
            if (forecast.DataSamples.Count == 0)
            {
                continue;
            }

            // Each computation runs on the thread pool but is awaited before the next starts, so
            // forecasts are processed in order.
            var forecastComputeResult = await Task.Run(() => ComputeForecast(forecast.Forecast.Time, GetComputeEndTimeForForecast(forecast), forecast.DataSamples)).ConfigureAwait(false);
            forecastsComputed.Add(forecastComputeResult);
        }

        // Drops the forecasts for which ComputeForecast returned null because the start was not
        // before the end.
        return forecastsComputed.Where(x => x != null);
    }

    private ForecastDataSamples<double> ComputeForecast(DateTime forecastTime, DateTime end, IList<DataSample<double>> samples)
    {
        var start = GetForecastVolumeComputationStartTime(forecastTime);
        // Example: a forecast issued at 14:30 starts at 15:00; if its end is also 15:00 it yields
        // no series.
        if (start >= end)
        {
            return null;
        }

        // Each hourly maximum is copied with a status that GetStatusForSample derives against the
        // raw forecast samples.
        var computedSamples = InfluxDataSampleHelper.AggregateDataSamples(start, end, TimeSpan.FromHours(1), AggregationFunction.Maximum, samples, CancellationToken.None).Select(sample => sample.DuplicateWithStatus(GetStatusForSample(sample, samples)));

        return new ForecastDataSamples<double>(new Forecast(forecastTime), computedSamples.ToReadOnlyCollection());
    }

    private DateTime GetForecastVolumeComputationStartTime(DateTime forecastTime)
    {
        // A la minute près, afin d'assurer la cohérence des calculs avec le calcul des volumes des flux Inflow/Outflow, car ces derniers n'ont que des data avec seconds à 0 et milliseconds à 0.
        if (forecastTime.Minute == 0)
        {
            return forecastTime;
        }

        // A non-zero minute rounds up to the next whole hour in UTC, so 10:25 becomes 11:00.
        // Seconds alone do not round, so 10:00:30 is returned as is.
        var nextHour = forecastTime.AddHours(1);
        return new DateTime(nextHour.Year,
                            nextHour.Month,
                            nextHour.Day,
                            nextHour.Hour,
                            0,
                            0,
                            DateTimeKind.Utc);
    }

    private DateTime GetComputeEndTimeForForecast(ForecastDataSamples<double> forecastDataSamples)
    {
        var forecastEndDate = forecastDataSamples.Forecast.Time.Add(forecastHorizon);
        var lastForecastSampleDate = forecastDataSamples.DataSamples.Max(sample => sample.Time);
        // The end is the earlier of issue time plus horizon and the last sample, moved one hour
        // on. Both 14:20 and 14:00 become 15:00, so the last hour is included.
        var endTime = forecastEndDate.Min(lastForecastSampleDate);
        if (endTime.Minute > 0)
        {
            endTime = endTime.AddHours(1);
            endTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, endTime.Hour, 0, 0, DateTimeKind.Utc);
        }
        else
        {
            endTime = endTime.AddHours(1);
        }
        return endTime;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Returns the first interval that strictly contains the date, or null.
    /// </summary>
    private InfluxPeriodInterval? GetCorrespondingIntervalForDate(InfluxPeriodInterval[] intervals, DateTime date)
    {
        foreach (var currentInterval in intervals)
        {
            if (date > currentInterval.StartTime && date < currentInterval.EndTime)
            {
                return currentInterval;
            }
        }
        return null;
    }

    private DataSample<double> ComputeObservedVolume(HydraulicComputeResultBase correspondingResult, ForecastDataSamples<double> lastForecast, DateTime lastObservedTime, InfluxPeriodInterval interval)
    {
        // Without a corresponding observed result nothing is estimated, even when a forecast
        // exists.
        if (correspondingResult?.Samples == null)
        {
            return null;
        }

        var dataInPeriod = new List<DataSample<double>>();
        // Joins all observed samples with the forecast samples after the last measured time up to
        // the interval end, so the forecast fills the part measurements did not reach.
        dataInPeriod.AddRange(correspondingResult.Samples);
        dataInPeriod.AddRange(lastForecast.DataSamples.Where(sample => sample.Time > lastObservedTime && sample.Time <= interval.EndTime));

        // Invalid or missing samples are removed before the coverage check and the integration.
        dataInPeriod = dataInPeriod.Where(sample => sample.IsValidAndNotMissing()).ToList();

        if (!IsIntervalFilled(dataInPeriod, interval))
        {
            return null;
        }

        // Integrates over the whole interval with a right-order rule; the estimated sample is
        // stamped at the interval start.
        var result = ScalarMathMethods.Integral(interval.StartTime, interval.EndTime, dataInPeriod, TimeSpan.Zero, IntegralOrder.Right);
        if (result.HasValue)
        {
            return InfluxDataSampleHelper.CreateRawBuilder<double>
            (
                interval.StartTime,
                result.Value
            ).WithStatus(DataSampleStatus.Estimated);
        }
        return null;
    }

    private static bool IsIntervalFilled(List<DataSample<double>> dataInPeriod, InfluxPeriodInterval interval)
    {
        if (dataInPeriod.Count == 0)
        {
            return false;
        }

        // Only the start is tested: the interval counts as filled when the earliest valid sample
        // is at or before its start, such as 09:00 for 10:00 to 11:00.
        var minTime = dataInPeriod.MinBy(data => data.Time).Time;

        if (minTime > interval.StartTime)
        {
            return false;
        }
        return true;
    }
    #endregion
}
