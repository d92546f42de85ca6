/*
 * Computes hydraulic flow and volume series for areas from the flow meters attached to them, and
 * recomputes only what the time-series tracker reports as changed. GetDependencies scans
 * catchments, catchment collection areas and collection systems, and records one area, series and
 * type dependency in the shared computeDependencies list. RegisterToTracker passes those series to
 * the tracker. ExecuteAsync reads the tracker's change set and builds one query per impacted area
 * and type. It computes flows, then observed volumes, then forecast volumes that reuse the
 * matching observed flow, saves the results through a dispatcher and commits the change set.
 * Queries are built only from computeDependencies, so GetDependencies must have filled it before
 * execution.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Core.Collection;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;

using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.AreaHydraulicIndicators;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/areahydraulicindicators/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResources), "HydraulicFlowSeriesTask")]
public class HydraulicSeriesTask : ITask
{
    /// <summary>
    /// The string keys that name each computation type and tag every dependency, query and result.
    /// Two lookups link them: a flow type maps to its volume type, and a model type maps to its
    /// observed type.
    /// </summary>
    internal const string InflowType = "InflowType";

    internal const string InflowModelType = "InflowModelType";

    internal const string OutflowType = "OutflowType";

    internal const string OutflowModelType = "OutflowModelType";

    internal const string InflowVolumeType = "InflowVolumeType";

    internal const string InflowVolumeModelType = "InflowVolumeModelType";

    internal const string OutflowVolumeType = "OutflowVolumeType";

    internal const string OutflowVolumeModelType = "OutflowVolumeModelType";

    /// <summary>
    /// Passed unchanged to the model flow computer and the model volume computer.
    /// </summary>
    private readonly TimeSpan forecastHorizon;

    /// <summary>
    /// The same id registers dependencies and later fetches changes from the tracker, so both calls
    /// see one change stream.
    /// </summary>
    private readonly Guid id = Guid.Parse("5389A644-1839-4303-8E95-AFEE9085577B");

    private readonly HydraulicFlowComputeResultSaver resultsSaver = new();

    /// <summary>
    /// Indexed by ComputeVolumeObsAsync and ComputeVolumeModelAsync with a flow result's type.
    /// Volume types are not keys, so a result with a volume type would throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<string, string> computationTypeToVolumeComputationType = new()
        {
            { InflowType, InflowVolumeType },
            { InflowModelType, InflowVolumeModelType },
            { OutflowType, OutflowVolumeType },
            { OutflowModelType, OutflowVolumeModelType },
        };

    /// <summary>
    /// Pairs each forecast flow result with the observed flow result of the same area, for example
    /// OutflowModelType with OutflowType.
    /// </summary>
    private readonly Dictionary<string, string> modelTypeToObsType = new()
        {
            { InflowVolumeModelType, InflowVolumeType },
            { InflowModelType, InflowType },
            { OutflowVolumeModelType, OutflowVolumeType },
            { OutflowModelType, OutflowType },
        };

    /// <summary>
    /// Shared state. GetDependencies fills it and execution reads it. It is never cleared, so
    /// repeated calls append, and the Distinct call below removes repeated entries because records
    /// compare by value.
    /// </summary>
    private List<HydraulicComputationDependency> computeDependencies = new();

    public HydraulicSeriesTask(TimeSpan forecastHorizon)
    {
        this.forecastHorizon = forecastHorizon;
    }

    public void Execute(IInfluxTaskExecutionContext context)
    {
        // Blocks the calling thread until the async work finishes.
        ExecuteAsync(context).GetAwaiter().GetResult();
    }

    public void RegisterToTracker(ITimeSeriesTrackerManager tracker, IEntityStore executionEntityStore)
    {
        // Calling GetDependencies here also fills computeDependencies as a side effect.
        tracker.RegisterDependencies(id, GetDependencies(executionEntityStore), isRelevantForReset: true);
    }

    public async Task ExecuteAsync(IInfluxTaskExecutionContext context)
    {
        // Returning here skips the commit, so the tracked changes are not marked as handled.
        if (context.CancellationToken.IsCancellationRequested )
        {
            return;
        }

        ITimeSeriesTrackerManager tracker = context.ServiceProvider.GetService<ITimeSeriesTrackerManager>();
        // Null when the tracker has no change set or an empty one. In that case nothing is
        // computed or committed.
        TimeSeriesTrackerChangeSet changeSet = GetRecomputeSeriesTrackerChangeSet(tracker);
        if (changeSet != null)
        {
            using (IComputeDispatcher dispatcher =
                   context.ComputeDispatcherFactory.Create("Hydraulic flow series computation", false))
            {
                await ComputeSeriesAsync(changeSet, dispatcher, context).ConfigureAwait(false);
            }

            // Reached only after every result is saved. If computing throws, for example on
            // cancellation, the commit is skipped.
            tracker.CommitChangeSet(changeSet);
        }
    }

    public IEnumerable<ScalarTimeSeries> GetDependencies(IEntityStore entityStore)
    {
        IInfluxSettingsService influxSettingsService = entityStore.GetService<IInfluxSettingsService>();

        List<IArea> allAreas = new();
        allAreas.AddRange(entityStore.GetEntities<Catchment>());
        allAreas.AddRange(entityStore.GetEntities<CatchmentCollectionArea>());
        allAreas.AddRange(entityStore.GetEntities<CollectionSystemBase>());

        foreach (IArea area in allAreas)
        {
            // A hard cast, so an area that is not an IInfluxEntity throws InvalidCastException.
            HydraulicAttachedProperty hydraulicProperty = ((IInfluxEntity)area).GetAttachedProperty<HydraulicAttachedProperty>();
            if (hydraulicProperty != null && hydraulicProperty.HasAnyFlow)
            {
                // from attached flows -> timeserie need computation
                computeDependencies.AddRange(PrepareComputeDependencies(influxSettingsService, area, hydraulicProperty.Inflows, InflowType, InflowModelType));
                computeDependencies.AddRange(PrepareComputeDependencies(influxSettingsService, area, hydraulicProperty.Outflows, OutflowType, OutflowModelType));
            }
        }

        computeDependencies = computeDependencies.Distinct().ToList();

        // One series can back several areas or types, so the returned series are made distinct
        // again.
        return computeDependencies.Select(dependency => dependency.TimeSeries).Distinct();
    }

    /// <summary>
    /// Maps each meter to dependencies. An observed series gets the observed type, and a model
    /// series gets the model type. A meter with only a model series also gets that model series
    /// under the observed type when the virtual flow meter setting is on for the area. A meter with
    /// neither series adds nothing.
    /// </summary>
    private List<HydraulicComputationDependency> PrepareComputeDependencies(IInfluxSettingsService influxSettingsService, IArea area, IEnumerable<FlowMeter> flowMeters,
        string observedType, string modelType)
    {
        List<HydraulicComputationDependency> dependencies = new();
        foreach (FlowMeter flowMeter in flowMeters)
        {
            if (flowMeter.FlowTimeSeries == null)
            {
                if (flowMeter.ModelFlowTimeSeries != null)
                {
                    dependencies.Add(new HydraulicComputationDependency { Area = area, TimeSeries = flowMeter.ModelFlowTimeSeries, Type = modelType });
                    if (area is InfluxEntity influxArea && influxSettingsService.UseVirtualFlowmeterForAreaIndicatorsInSettings(influxArea))
                    {
                        dependencies.Add(new HydraulicComputationDependency { Area = area, TimeSeries = flowMeter.ModelFlowTimeSeries, Type = observedType });
                    }
                }
            }
            else
            {
                dependencies.Add(new HydraulicComputationDependency
                    { Area = area, TimeSeries = flowMeter.FlowTimeSeries, Type = observedType });
                if (flowMeter.ModelFlowTimeSeries != null)
                {
                    dependencies.Add(new HydraulicComputationDependency 
                        { Area = area, TimeSeries = flowMeter.ModelFlowTimeSeries, Type = modelType });
                }
            }
        }

        return dependencies;
    }

    /// <summary>
    /// Progress runs in five 20% bands: flows, observed volumes, forecast volumes, saving flows,
    /// saving volumes. With 4 queries, the second flow reports 2 * 20 / 4 = 10. An empty list skips
    /// its loop, so no division by zero happens.
    /// </summary>
    private async Task ComputeSeriesAsync(TimeSeriesTrackerChangeSet changeSet, IComputeDispatcher dispatcher, IInfluxTaskExecutionContext context)
    {
        HydraulicFlowComputeQuery[] queries =
           (await GetComputeQueriesFromTrackerChangesAsync(changeSet, context.ServiceProvider.GetService<ITimeService>(), context.CancellationToken).ConfigureAwait(false)).ToArray();

        context.CancellationToken.ThrowIfCancellationRequested();

        var flowResults = new List<HydraulicComputeResultBase>();
        for (var i = 0; i < queries.Length; i++)
        {
            context.CancellationToken.ThrowIfCancellationRequested();

            HydraulicFlowComputeQuery query = queries[i];
            flowResults.Add(
                await ComputeFlowAsync(query, context.CancellationToken).ConfigureAwait(false));
            context.Progress.ReportProgress((i + 1) * 20.0 / queries.Length); // 0 -> 20%
        }

        var volumeResults = new List<HydraulicComputeResultBase>();
        // Flow results are split by runtime class. Observed results feed the observed volume loop,
        // and forecast results feed the forecast volume loop.
        var flowResultObs = flowResults.OfType<HydraulicObservedComputeResult>().ToList(); 

        var flowResultModel = flowResults.OfType<HydraulicForecastComputeResult>().ToList(); 

        for (var i = 0; i < flowResultObs.Count; i++)
        {
            context.CancellationToken.ThrowIfCancellationRequested();

            HydraulicObservedComputeResult flowResult = flowResultObs[i];
            // A flow result without samples yields no volume result, but it is still saved below.
            if (flowResult.Samples.Any())
            {
                volumeResults.Add(
                    await ComputeVolumeObsAsync(flowResult, context.CancellationToken).ConfigureAwait(false));
            }

            context.Progress.ReportProgress(20.0 + (i + 1) * 20.0 / flowResultObs.Count);
        }

        // Treatment of forecast volume computation depends if an observed volume has been computed before (so we get its result)
        for (var i = 0; i < flowResultModel.Count; i++)
        {
            context.CancellationToken.ThrowIfCancellationRequested();

            HydraulicForecastComputeResult flowResult = flowResultModel[i];
            // Throws if a forecast result carries a type that is not in modelTypeToObsType.
            string correspondingObservedType = modelTypeToObsType[flowResult.Type];
            HydraulicObservedComputeResult correspondingObsFlowResult =
                flowResultObs.SingleOrDefault(result => result.Type == correspondingObservedType && result.Area == flowResult.Area);
            if (correspondingObsFlowResult == null)
            {
                // no obs volume already computed (because no obs flow exists) 
                IEnumerable<ScalarTimeSeries> series = computeDependencies.Where(cd => cd.Type == correspondingObservedType && cd.Area == flowResult.Area).SelectNonNull(cd => cd.TimeSeries);

                var query = new HydraulicFlowComputeQuery(new IntervalTime(flowResult.Start, flowResult.End), series)
                    { Area = flowResult.Area, Type = correspondingObservedType };
                var computer = new HydraulicFlowComputer();
                correspondingObsFlowResult = await computer.ComputeAsync(query, context.CancellationToken);
            }

            // The observed counterpart above is computed even when this check then skips the
            // forecast volume.
            if (flowResult.ForecastDataSamples.Any())
            {
                volumeResults.Add(
            await ComputeVolumeModelAsync(flowResult, correspondingObsFlowResult, context.CancellationToken).ConfigureAwait(false));
            }

            context.Progress.ReportProgress(40.0 + (i + 1) * 20.0 / flowResultModel.Count);
        }

        // Flows are saved before volumes, all through the same dispatcher.
        for (var i = 0; i < flowResults.Count; i++) 
        {
            context.CancellationToken.ThrowIfCancellationRequested();

            await resultsSaver.SaveResultAsync(flowResults[i], dispatcher);
            context.Progress.ReportProgress(60.0 + (i + 1) * 20.0 / flowResults.Count);
        }


        for (var i = 0; i < volumeResults.Count; i++)
        {
            context.CancellationToken.ThrowIfCancellationRequested();

            await resultsSaver.SaveResultAsync(volumeResults[i], dispatcher).ConfigureAwait(false);
            context.Progress.ReportProgress(80.0 + (i + 1) * 20.0 / volumeResults.Count);
        }

        context.Progress.ReportProgress(100.0);
    }

    private async Task<IEnumerable<HydraulicFlowComputeQuery>> GetComputeQueriesFromTrackerChangesAsync(TimeSeriesTrackerChangeSet changeSet, ITimeService timeService, CancellationToken cancellationToken)
    {
        // A single interval covering all changes is applied to every query built below.
        IntervalTime changesMaxInterval =
            await TimeSeriesTrackerChangeSetHelper.GetExtendedComputeIntervalTimeAsync(changeSet, timeService, cancellationToken).ConfigureAwait(false);

        // Changes without a series are dropped.
        IEnumerable<TimeSeriesBase> impactedSeries = changeSet.Changes.SelectNonNull(change => change.TimeSeries).Distinct();

        // The changed series decide which area and type pairs need work. After grouping, only the
        // area and its distinct types are kept.
        var areaEntries = computeDependencies
            .Where(dependency => impactedSeries.Contains(dependency.TimeSeries))
            .Select(dependency => new HydraulicFlowComputationEntry
                { Interval = changesMaxInterval, Area = dependency.Area, Type = dependency.Type, TimeSeries = dependency.TimeSeries })
            .GroupBy(entry => entry.Area,
                (area, areaGroup) =>
                    new { Area = area, ComputationTypes = areaGroup.Select(group => group.Type).Distinct().ToList() });

        List<HydraulicFlowComputeQuery> queries = new();
        foreach (var group in areaEntries)
        {
            foreach (var item in group.ComputationTypes)
            {
                // Takes every series of the area and type, not only the changed ones. For example,
                // if an area has two inflow meters and one changes, the query still holds both
                // inflow series.
                IEnumerable<ScalarTimeSeries> series = computeDependencies.Where(dependency => dependency.Area == group.Area && dependency.Type == item).Select(entry => entry.TimeSeries);
                var query = new HydraulicFlowComputeQuery(changesMaxInterval, series)
                    { Area = group.Area, Type = item };
                queries.Add(query);
            }
        }

        // Whether this Distinct removes anything depends on how HydraulicFlowComputeQuery defines
        // equality.
        return queries.Distinct();
    }

    /// <summary>
    /// A flow can be computed from differences of depth, on the horizon time of the query, in comparison to the previous depth.
    /// That's why the query interval should be prepended with a SamplingTime.
    /// As data are cleaned before this computation, we don't want to reuse already computed values from series if there will be a recomputed.
    /// </summary>
    private async Task<HydraulicObservedComputeResult> CleanThenComputeFlowAsync(HydraulicFlowComputeQuery query, CancellationToken cancellationToken)
    {
        // Runs before computing so that the computer does not read old values that this run
        // replaces.
        await resultsSaver.CleanObservedAttachedTimeSeriesAsync(query, cancellationToken).ConfigureAwait(false);

        var computer = new HydraulicFlowComputer();
        return await computer.ComputeAsync(query, cancellationToken).ConfigureAwait(false);
    }


    /// <summary>
    /// Flow model computations compare values to last obs data so no need to clean series to get last obs data insted of last model data.
    /// </summary>
    private async Task<HydraulicComputeResultBase> ComputeFlowAsync(HydraulicFlowComputeQuery query, CancellationToken cancellationToken)
    {
        // Observed flow types are cleaned and then computed, and model flow types use the
        // horizon-bound model computer. Volume types and any other type throw
        // NotImplementedException.
        if (query.Type == OutflowType || query.Type == InflowType)
        {
            return await CleanThenComputeFlowAsync(query, cancellationToken).ConfigureAwait(false);
        }

        if (query.Type == OutflowModelType || query.Type == InflowModelType)
        {
            var computer = new HydraulicFlowModelComputer(forecastHorizon);
            return await computer.ComputeAsync(query, cancellationToken).ConfigureAwait(false);
        }

        throw new System.NotImplementedException("Flow Computer for type " + query.Type + " is not implemented");
    }

    /// <summary>
    /// Volume computation can be performed on observed data
    /// </summary>
    private Task<HydraulicObservedComputeResult> ComputeVolumeObsAsync(HydraulicComputeResultBase result, CancellationToken cancellationToken)
    {
        // Maps the flow type to its volume type, for example InflowType to InflowVolumeType. The
        // volume result carries that type.
        string type = computationTypeToVolumeComputationType[result.Type];
        var computer = new HydraulicVolumeComputer();
        return computer.ComputeAsync(result, type, cancellationToken);
    }

    /// <summary>
    /// Volume computation can be performed on forecast data
    /// 
    /// </summary>
    private Task<HydraulicForecastComputeResult> ComputeVolumeModelAsync(HydraulicForecastComputeResult result,
        HydraulicObservedComputeResult correspondingObservedResult,
        CancellationToken cancellationToken)
    {
        // The observed result passed in may come from this run's flow loop or from the fallback
        // computation done in ComputeSeriesAsync.
        string type = computationTypeToVolumeComputationType[result.Type];
        var computer = new HydraulicVolumeModelComputer(forecastHorizon);
        return computer.ComputeAsync(result, correspondingObservedResult, type, cancellationToken);
    }

    private TimeSeriesTrackerChangeSet GetRecomputeSeriesTrackerChangeSet(ITimeSeriesTrackerManager tracker)
    {
        // A null change set and an empty one both lead to a null return, so ExecuteAsync does
        // nothing in either case.
        TimeSeriesTrackerChangeSet changeSet = tracker.GetChanges(id);
        if (changeSet != null)
        {
            // test change set is not empty (empty at startup)
            if (changeSet.Changes.Any())
            {
                return changeSet;
            }
        }

        return null;
    }

    /// <summary>
    /// Adds the shared change interval to a dependency. Grouping then reads only its area and type.
    /// </summary>
    private record HydraulicFlowComputationEntry : HydraulicComputationDependency
    {
        public IntervalTime Interval { get; set; }
    }

    /// <summary>
    /// Area and type come from the base record. Value equality is what lets Distinct and Contains
    /// match dependencies.
    /// </summary>
    private record HydraulicComputationDependency : HydraulicComputationBase
    {
        public ScalarTimeSeries TimeSeries { get; set; }
    }
}
