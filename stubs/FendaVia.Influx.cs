// Stand-in for the Influx host (not the real one): entities, their attached properties, settings and series.
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx;

public interface IArea
{
    ScalarTimeSeries GetAttachedScalarTimeSeries(string tag);
}

public interface IInfluxEntity
{
    T GetAttachedProperty<T>() where T : class;
}

public abstract class InfluxEntity : IInfluxEntity
{
    internal readonly Dictionary<Type, object> Attached = new();
    private readonly Dictionary<string, ScalarTimeSeries> attachedSeries = new();

    public string Name { get; set; }

    public IReadOnlyDictionary<string, ScalarTimeSeries> AttachedSeries => attachedSeries;

    public T GetAttachedProperty<T>() where T : class => Attached.GetValueOrDefault(typeof(T)) as T;

    public ScalarTimeSeries GetAttachedScalarTimeSeries(string tag) => attachedSeries.GetValueOrDefault(tag);

    internal void AttachSeries(string tag, ScalarTimeSeries series) => attachedSeries[tag] = series;
}
