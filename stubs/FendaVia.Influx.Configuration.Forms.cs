// Stand-in for the Influx host (not the real one): form builders registration.
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Configuration.Forms;

public static class ConfiguratorOptionsFormsExtensions
{
    public static void RegisterConfiguratorFormMetadataBuilder<T>(this ConfiguratorOptions options)
        where T : IFormMetadataBuilder, new()
        => options.FormBuilders.Add(typeof(T));
}
