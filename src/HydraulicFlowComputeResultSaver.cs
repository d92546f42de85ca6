/*
 * Writes hydraulic computation results into the scalar time series attached to an area, choosing
 * the series by the tag mapped from the result's computation type. SaveResultAsync first saves the
 * observed samples clipped to Start and End and reports them to the dispatcher. For forecast
 * results it then saves and reports each forecast on the same series.
 * CleanObservedAttachedTimeSeriesAsync deletes the query's time range from the series chosen the
 * same way. The static tag lookup is also used by the volume model computer to find the measured
 * flow series.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Influx.Shared.Influx;

namespace FendaVia.Influx.AreaHydraulicIndicators;

internal class HydraulicFlowComputeResultSaver
{
    /// <summary>
    /// The measured and model variants of each computation type share one tag, so both write to the
    /// same attached series.
    /// </summary>
    private static readonly Dictionary<string, string> TagForComputationType = new()
    {
        { HydraulicSeriesTask.InflowType, AreaAutoConfigurator.InflowsTag},
        { HydraulicSeriesTask.InflowModelType, AreaAutoConfigurator.InflowsTag},
        { HydraulicSeriesTask.OutflowType, AreaAutoConfigurator.OutflowsTag},
        { HydraulicSeriesTask.OutflowModelType, AreaAutoConfigurator.OutflowsTag},
        { HydraulicSeriesTask.InflowVolumeType, AreaAutoConfigurator.AreaIncomingVolumeTag},
        { HydraulicSeriesTask.InflowVolumeModelType, AreaAutoConfigurator.AreaIncomingVolumeTag},
        { HydraulicSeriesTask.OutflowVolumeType, AreaAutoConfigurator.AreaOutgoingVolumeTag},
        { HydraulicSeriesTask.OutflowVolumeModelType, AreaAutoConfigurator.AreaOutgoingVolumeTag}
    };

    public static string GetTagFromComputationType(string computationType)
    {
        // The indexer throws KeyNotFoundException for any type not in the map; there is no
        // fallback tag.
        return TagForComputationType[computationType];
    }

    public async Task CleanObservedAttachedTimeSeriesAsync(HydraulicFlowComputeQuery query, CancellationToken cancellationToken)
    {
        query.IsNotNull();
        query.Area.IsNotNull();

        var observedTimeSeries = query.Area.GetAttachedScalarTimeSeries(TagForComputationType[query.Type]);
        // When the area has no series attached under this tag there is nothing to delete, and the
        // call does nothing.
        if (observedTimeSeries != null)
        {
            await observedTimeSeries.DeleteDataSamplesAsync(new DataSamplesDeletionCriteria(query.StartTime, query.EndTime), cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task SaveResultAsync(HydraulicComputeResultBase result, IComputeDispatcher dispatcher, CancellationToken cancellationToken = default)
    {
        result.IsNotNull();
        dispatcher.IsNotNull();

        // Observed samples are saved before forecasts, and a forecast result writes both to this
        // one series.
        var timeSeries = result.Area.GetAttachedScalarTimeSeries(TagForComputationType[result.Type]);
        await SaveObsResultAsync(timeSeries, result, dispatcher, cancellationToken).ConfigureAwait(false);

        if (result is HydraulicForecastComputeResult forecastResult)
        {
            await SaveForecastResultAsync(timeSeries, forecastResult, dispatcher, cancellationToken).ConfigureAwait(false);
        }
    }

    private static async Task SaveObsResultAsync(ScalarTimeSeries timeSeries, HydraulicComputeResultBase result, IComputeDispatcher dispatcher, CancellationToken cancellationToken = default)
    {
        var samplesToSave = GetObsSamplesToSave(result);
        // The dispatcher is told only when samples were actually written, so an empty window skips
        // both the save and the notification.
        if (samplesToSave.Length > 0)
        {
            await timeSeries.SaveDataSamplesAsync(samplesToSave, cancellationToken).ConfigureAwait(false);
            dispatcher.AppendObservedCompute(samplesToSave, timeSeries);
        }
    }

    private static async Task SaveForecastResultAsync(ScalarTimeSeries timeSeries, HydraulicForecastComputeResult result, IComputeDispatcher dispatcher, CancellationToken cancellationToken = default)
    {
        // A null forecast list is skipped. Each forecast is saved and then reported with its own
        // forecast time, one after another.
        if (result.ForecastDataSamples != null)
        {
            foreach (var forecast in result.ForecastDataSamples)
            {
                await timeSeries.SaveForecastDataSamplesAsync(forecast, cancellationToken).ConfigureAwait(false);
                dispatcher.AppendForecastCompute(forecast.DataSamples, forecast.Forecast.Time, timeSeries);
            }
        }
    }

    private static DataSample<double>[] GetObsSamplesToSave(HydraulicComputeResultBase result)
    {
        if (result.Samples == null)
        {
            return Array.Empty<DataSample<double>>();
        }

        // Both bounds are inclusive: with Start 00:00 and End 03:00, samples at 00:00 and 03:00
        // are kept and one at 03:30 is dropped.
        return result.Samples.Where(s => s.Time >= result.Start && s.Time <= result.End).ToArray();
    }
}
