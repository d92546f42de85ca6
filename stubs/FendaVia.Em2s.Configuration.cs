// Stand-in for the Influx host (not the real one): configuration building blocks.
namespace FendaVia.Em2s.Configuration;

[AttributeUsage(AttributeTargets.Property)]
public class ConfigurationPersistableAttribute : Attribute { }

/// <summary>A property that the host attaches to an entity of type TOwner.</summary>
public abstract class AttachedProperty<TOwner> { }

public class EntityCollection<T>
{
    public IList<T> Collection { get; } = new List<T>();
}

/// <summary>Base of the settings that attach to entities.</summary>
public abstract class InfluxSettingItem { }

public enum PeriodSpanUnit { Hours }

public record PeriodSpan(int Value, PeriodSpanUnit Unit);
