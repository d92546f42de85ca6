using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.AreaHydraulicIndicators;

/// <summary>
/// Sums the observed samples of all the query's series into one time-ordered series.
/// </summary>
internal class HydraulicFlowComputer
{
    private readonly DataSamplesSumAggregator aggregator = new();

    public async Task<HydraulicObservedComputeResult> ComputeAsync(
        HydraulicFlowComputeQuery query,
        CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(query);

        var observedData = await ComputeObservedAsync(query, cancellationToken).ConfigureAwait(false);
        return new HydraulicObservedComputeResult(query.Area, query.Type, query.StartTime, query.EndTime,
            observedData);
    }

    private async Task<IOrderedEnumerable<DataSample<double>>> ComputeObservedAsync(HydraulicFlowComputeQuery query,
        CancellationToken cancellationToken)
    {
        var allTimeSeriesSamples = new List<TimeSeriesDataSamples<double>>();
        // Stays MinValue when no series has a sample at or before StartTime.
        DateTime maxStartDateBeforeStart = DateTime.MinValue;

        foreach (var serie in query.TimeSeries)
        {
            var samples = await serie.GetDataSamplesWithPreviousValidAsync(query.StartTime, query.EndTime,
                    cancellationToken)
                .ConfigureAwait(false);

            // An empty series yields MinValue. That never passes the greater-than test, so it does
            // not move the anchor.
            DateTime firstValidValueDate = samples.Length == 0 ? DateTime.MinValue : samples[0].Time;

            // Keep in memory what is the latest point with valid date before beginning to include in the sum
            // Exemple: first item in the series found is at 06:00 but should be 07:00, so the first item is included to compute average at 07:00
            // Then the first item will be removed later on when sample are aggregated
            if (firstValidValueDate <= query.StartTime && firstValidValueDate > maxStartDateBeforeStart)
            {
                // The latest such date across all series wins. With series starting at 06:00 and
                // 06:30 and StartTime 07:00, the anchor is 06:30.
                maxStartDateBeforeStart = firstValidValueDate;
            }

            allTimeSeriesSamples.Add(new TimeSeriesDataSamples<double>(serie, samples));
        }

        var aggregatedObservedData = await aggregator.AggregateSamplesAsync(allTimeSeriesSamples,
            maxStartDateBeforeStart,
            cancellationToken).ConfigureAwait(false);
        // OrderBy is lazy, so the sort runs again each time the result is enumerated.
        return aggregatedObservedData.OrderBy(sample => sample.Time);
    }
}
