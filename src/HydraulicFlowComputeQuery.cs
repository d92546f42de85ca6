/*
 * Query for a hydraulic flow computation over a set of scalar series, with its interval widened to
 * whole-hour bounds.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.AreaHydraulicIndicators;

internal record HydraulicFlowComputeQuery : HydraulicComputationBase
{
    public HydraulicFlowComputeQuery(IntervalTime interval,
        IEnumerable<ScalarTimeSeries> timeSeries)
    {
        // Both interval bounds must be set. Reading Value on a null start or end throws.
        SetAdjustedTimes(interval.Start!.Value, interval.End!.Value);
        TimeSeries = timeSeries;
    }

    public DateTime StartTime { get; private set; }

    public DateTime EndTime { get; private set; }

    public IEnumerable<ScalarTimeSeries> TimeSeries { get; init; }

    private void SetAdjustedTimes(DateTime start, DateTime end)
    {
        StartTime = start.RoundDate(TimeSpan.FromHours(1));
        EndTime = end.RoundDateToUpper(TimeSpan.FromHours(1));
    }
}
