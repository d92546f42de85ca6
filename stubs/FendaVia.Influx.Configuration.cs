// Stand-in for the Influx host (not the real one): GUI settings, quantities and global settings registration.
using FendaVia.Em2s.Configuration;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.Configuration;

public class GuiSettings : InfluxEntity
{
    public TimeSpan DefaultForecast { get; set; }
}

public enum StandardQuantities { Volume, FlowRate }

public record StandardQuantity(string Name);

public static class ModuleRegistrationMediator
{
    /// <summary>Registers T as a global setting: the host holds one instance of it, the fallback of every entity.</summary>
    public static void RegisterGlobalSetting<T>(string name, ConfiguratorOptions options) where T : InfluxSettingItem, new()
        => options.GlobalSettings[typeof(T)] = name;
}
