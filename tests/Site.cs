/*
 * Builds a host with the module loaded and one catchment named A that carries a hydraulic attached
 * property, and offers helpers used by every test class. Meter adds a flow meter to the
 * catchment's inflow or outflow list; Start runs Configure and then Start, so auto configuration
 * sees the meters added before it. The static helpers write observed or forecast samples and read
 * them back as time and value pairs.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.AreaHydraulicIndicators;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Host;

namespace AreaHydraulicIndicators.Tests;

/// <summary>The module loaded by the host stand-in, with one catchment.</summary>
internal sealed class Site
{
    /// <summary>
    /// The module is loaded before the attach, because the host rejects the property on entity
    /// types that are not registered for it.
    /// </summary>
    public Site()
    {
        Host.Load(new AreaHydraulicIndicatorsModule());
        Host.EntityStore.Add(Area);
        Host.Attach(Area, new HydraulicAttachedProperty());
    }

    /// <summary>
    /// The two-hour span is the forecast horizon that FlowTests relies on.
    /// </summary>
    public InfluxApplication Host { get; } = new(TimeSpan.FromHours(2));
    public Catchment Area { get; } = new() { Name = "A" };

    public FlowMeter Meter(bool inflow = true, bool observed = true, bool model = true)
    {
        // Leaving a series null models a meter that has only model data or only observed data.
        var meter = new FlowMeter { FlowTimeSeries = observed ? new() : null, ModelFlowTimeSeries = model ? new() : null };
        var flows = Area.GetAttachedProperty<HydraulicAttachedProperty>();
        (inflow ? flows.Inflows : flows.Outflows).Add(meter);
        return meter;
    }

    public void Start()
    {
        Host.Configure();
        Host.Start();
    }

    /// <summary>
    /// The tags are those attached by auto configuration, so this is only used after Start.
    /// </summary>
    public ScalarTimeSeries Series(string tag) => Area.GetAttachedScalarTimeSeries(tag);

    /// <summary>
    /// Every time is UTC on one fixed day; only the hour and the minute vary.
    /// </summary>
    public static DateTime At(int hour, int minute = 0) => new(2026, 12, 10, hour, minute, 0, DateTimeKind.Utc);

    public static void Save(ScalarTimeSeries series, params (DateTime, double)[] values)
        => series.SaveDataSamplesAsync(Samples(values)).Wait();

    public static void SaveForecast(ScalarTimeSeries series, DateTime time, params (DateTime, double)[] values)
        => series.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(time), Samples(values).ToList())).Wait();

    public static (DateTime, double)[] Values(IEnumerable<DataSample<double>> samples)
        => samples.Select(sample => (sample.Time, sample.Value)).ToArray();

    public static (DateTime, double)[] Forecast(ScalarTimeSeries series, DateTime time)
        => Values(series.Forecasts.Single(forecast => forecast.Forecast.Time == time).DataSamples);

    /// <summary>
    /// Every saved sample is Valid, so any Estimated status in a result comes from the task.
    /// </summary>
    private static IEnumerable<DataSample<double>> Samples((DateTime Time, double Value)[] values)
        => values.Select(value => new DataSample<double>(value.Time, value.Value, DataSampleStatus.Valid));
}
