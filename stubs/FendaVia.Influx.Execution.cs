// Stand-in for the Influx host (not the real one): the task execution context, settings bases and indicator helpers.
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.FunctionExtensions;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Execution;

public interface IInfluxTaskExecutionContext
{
    CancellationToken CancellationToken { get; }
    IServiceProvider ServiceProvider { get; }
    ComputeDispatcherFactory ComputeDispatcherFactory { get; }
    TaskProgress Progress { get; }
}

public record TaskExecutionContext(CancellationToken CancellationToken, IServiceProvider ServiceProvider,
    ComputeDispatcherFactory ComputeDispatcherFactory, TaskProgress Progress) : IInfluxTaskExecutionContext;

public class ComputeDispatcherFactory
{
    public List<ComputeDispatcher> Created { get; } = new();

    public IComputeDispatcher Create(string name, bool notify)
    {
        var dispatcher = new ComputeDispatcher(name);
        Created.Add(dispatcher);
        return dispatcher;
    }
}

public class TaskProgress
{
    public double Value { get; private set; }

    public void ReportProgress(double value) => Value = value;
}

/// <summary>Entity base of the modules' settings.</summary>
public abstract class InfluxSettingsEntity : InfluxEntity { }

public class InfluxSchedulerConfiguration
{
    public bool Enable { get; set; }
    public PeriodSpan Period { get; set; }
}

public static class ModelIndicatorsHelper
{
    /// <summary>One volume a step, at its start: the integral of the flow over the step; none for a step the samples do not cover.</summary>
    public static DataSample<double>[] IntegrateDataSamples(DateTime start, DateTime end, TimeSpan step, IEnumerable<DataSample<double>> samples)
    {
        var flows = samples.ToList();
        var volumes = new List<DataSample<double>>();
        foreach (var interval in ComputePeriod.Create(start, end, step).Intervals)
        {
            var volume = ScalarMathMethods.Integral(interval.StartTime, interval.EndTime, flows, TimeSpan.Zero, IntegralOrder.Right);
            if (volume.HasValue)
            {
                volumes.Add(new DataSample<double>(interval.StartTime, volume.Value, DataSampleStatus.Valid));
            }
        }

        return volumes.ToArray();
    }
}
