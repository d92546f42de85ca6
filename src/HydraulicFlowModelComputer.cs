/*
 * Computes forecast flow totals for an area from model series. For each distinct forecast time
 * that any series has between the query's start and end, it fetches every series' forecast samples
 * up to the horizon past that time. It sums them with DataSamplesSumAggregator and returns one
 * time-ordered forecast per forecast time, with the list sorted by forecast time. The observed
 * part of the result is left empty.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.AreaHydraulicIndicators;

internal class HydraulicFlowModelComputer
{
    /// <summary>
    /// Length of each forecast window measured from its forecast time. For example, a forecast at
    /// 06:00 with a 48-hour horizon is read up to 06:00 two days later.
    /// </summary>
    private readonly TimeSpan forecastHorizon;

    private readonly DataSamplesSumAggregator aggregator = new();

    public HydraulicFlowModelComputer(TimeSpan forecastHorizon)
    {
        this.forecastHorizon = forecastHorizon;
    }

    public async Task<HydraulicForecastComputeResult> ComputeAsync(HydraulicFlowComputeQuery query,
        CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(query);

        var forecastData =
            await ComputeForecastAsync(query.StartTime, query.EndTime, query.TimeSeries, cancellationToken)
                .ConfigureAwait(false);
        return new HydraulicForecastComputeResult(query.Area, query.Type, query.StartTime, query.EndTime,
            Enumerable.Empty<DataSample<double>>(), forecastData);
    }

    private async Task<List<ForecastDataSamples<double>>> ComputeForecastAsync(DateTime start, DateTime end,
        IEnumerable<ScalarTimeSeries> modelSeries, CancellationToken cancellationToken)
    {
        var allForecastTimes = modelSeries
            .SelectMany(modelSerie => modelSerie.GetAllForecastTimes(start, end))
            .Distinct();
        var allForecasts = new List<ForecastDataSamples<double>>();
        foreach (var forecastTime in allForecastTimes)
        {
            allForecasts.Add(await ComputeForecastAsync(forecastTime, modelSeries, cancellationToken)
                .ConfigureAwait(false));
        }

        return allForecasts.OrderBy(forecast => forecast.Forecast.Time).ToList();
    }

    private async Task<ForecastDataSamples<double>> ComputeForecastAsync(
        DateTime forecastTime,
        IEnumerable<TimeSeriesBase<double>> modelSeries,
        CancellationToken cancellationToken)
    {
        var endTimeQuery = forecastTime + forecastHorizon;
        var allTimeSeriesSamples = new List<TimeSeriesDataSamples<double>>();
        foreach (var series in modelSeries)
        {
            // Cancellation is checked before each series is queried.
            cancellationToken.ThrowIfCancellationRequested();
            var forecastDataIntervalQuery = new TimeSeriesForecastDataIntervalQuery(forecastTime,
                new IntervalTimeSeriesQuery(forecastTime, endTimeQuery));

            var forecastData =
                await series.GetForecastDataSamplesAsync(forecastDataIntervalQuery).ConfigureAwait(false);

            // Series with no forecast data for this time are skipped, so the sum covers only the
            // series that returned data.
            if (forecastData != null)
            {
                allTimeSeriesSamples.Add(new TimeSeriesDataSamples<double>(series, forecastData.DataSamples));
            }
        }

        var aggregatedForecasts = await aggregator.AggregateSamplesAsync(allTimeSeriesSamples, forecastTime,
            cancellationToken).ConfigureAwait(false);

        return new ForecastDataSamples<double>(new Forecast(forecastTime),
            aggregatedForecasts.OrderBy(sample => sample.Time).ToList());
    }
}
