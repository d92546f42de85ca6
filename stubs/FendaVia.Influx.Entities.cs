// Stand-in for the Influx host (not the real one): the area and flow meter entities, and the settings service.
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities;

public class Catchment : InfluxEntity, IArea { }

public class CollectionSystemBase : InfluxEntity, IArea { }

public class CatchmentCollectionArea : InfluxEntity, IArea { }

public class FlowMeter : InfluxEntity
{
    public ScalarTimeSeries FlowTimeSeries { get; set; }
    public ScalarTimeSeries ModelFlowTimeSeries { get; set; }
}

public interface IInfluxSettingsService
{
    T GetSettingUsingDefaultHierarchy<T>(InfluxEntity entity) where T : InfluxSettingItem;
}

public class InfluxSettingsService : IInfluxSettingsService
{
    /// <summary>The global settings, by type (see ModuleRegistrationMediator.RegisterGlobalSetting).</summary>
    public Dictionary<Type, InfluxSettingItem> Global { get; } = new();

    public T GetSettingUsingDefaultHierarchy<T>(InfluxEntity entity) where T : InfluxSettingItem
        => entity.GetAttachedProperty<T>() ?? Global.GetValueOrDefault(typeof(T)) as T;
}
