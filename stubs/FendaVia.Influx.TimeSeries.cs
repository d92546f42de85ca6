// Stand-in for the Influx host (not the real one): a period cut into intervals.
namespace FendaVia.Influx.TimeSeries;

public readonly record struct InfluxPeriodInterval(DateTime StartTime, DateTime EndTime);

public record ComputePeriod(InfluxPeriodInterval[] Intervals)
{
    public static ComputePeriod Create(DateTime start, DateTime end, TimeSpan step)
    {
        var intervals = new List<InfluxPeriodInterval>();
        for (var time = start; time < end; time += step)
        {
            intervals.Add(new InfluxPeriodInterval(time, time + step));
        }

        return new ComputePeriod(intervals.ToArray());
    }
}
