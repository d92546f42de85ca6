// Stand-in for the Influx host (not the real one): tasks, their registration and the series change tracker.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Em2s.Execution;

public interface ITask
{
    void Execute(IInfluxTaskExecutionContext context);
}

public class TaskConfiguration(InfluxSchedulerConfiguration scheduler)
{
    public InfluxSchedulerConfiguration Scheduler => scheduler;
    public bool AllowConcurrentExecution { get; set; }
    public bool IsUserSchedulable { get; set; }
    public bool DisplayTraceOfStartAndEnd { get; set; }
}

public record RegisteredTask(string Name, ITask Task, TaskConfiguration Configuration);

public interface ITaskRegistrationService
{
    void RegisterTask(string name, ITask task, TaskConfiguration configuration);
}

public class TaskRegistrationService : ITaskRegistrationService
{
    public List<RegisteredTask> Tasks { get; } = new();

    public void RegisterTask(string name, ITask task, TaskConfiguration configuration)
        => Tasks.Add(new RegisteredTask(name, task, configuration));
}

public interface ITimeSeriesTrackerManager
{
    void RegisterDependencies(Guid id, IEnumerable<ScalarTimeSeries> series, bool isRelevantForReset);
    TimeSeriesTrackerChangeSet GetChanges(Guid id);
    void CommitChangeSet(TimeSeriesTrackerChangeSet changeSet);
}

/// <summary>Records, for each registered id, the changes on its series that are not committed yet.</summary>
public class TimeSeriesTrackerManager : ITimeSeriesTrackerManager
{
    private readonly Dictionary<Guid, List<TimeSeriesChange>> pending = new();

    public void RegisterDependencies(Guid id, IEnumerable<ScalarTimeSeries> series, bool isRelevantForReset)
    {
        var changes = pending[id] = new List<TimeSeriesChange>();
        foreach (var timeSeries in series)
        {
            timeSeries.Changed += interval => changes.Add(new TimeSeriesChange(timeSeries, interval));
        }
    }

    public TimeSeriesTrackerChangeSet GetChanges(Guid id)
        => pending.TryGetValue(id, out var changes) ? new TimeSeriesTrackerChangeSet(id, changes.ToList()) : null;

    public void CommitChangeSet(TimeSeriesTrackerChangeSet changeSet)
        => pending[changeSet.Id].RemoveAll(change => changeSet.Changes.Contains(change));
}

public interface IExecutionApplicationModuleStartingContext : IServiceProvider
{
    IEntityStore EntityStore { get; }
}
