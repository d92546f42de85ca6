/*
 * Registers form metadata for three hydraulic settings types. Each type starts with all of its
 * fields excluded, and only the members named in Show are added back.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.AreaHydraulicIndicators
{
    public class HydraulicConfigurationFormBuilder : IFormMetadataBuilder
    {
        public void Configure(IFormMetadataService service)
        {
            service.IsNotNull();

            // Because of ExcludeAll, members that Show does not name, such as HasAnyFlow, stay off
            // the form.
            service.ForType<HydraulicAttachedProperty>(AllFieldsBehavior.ExcludeAll)
                .Show(e => e.Inflows)
                .Show(e => e.Outflows);
            service.ForType<AreaHydraulicIndicatorsSetting>(AllFieldsBehavior.ExcludeAll)
                .Show(e => e.InfluxScheduler);
            service.ForType<AreaHydraulicIndicatorsVirtualSettings>(AllFieldsBehavior.ExcludeAll)
                .Show(e => e.UseVirtualFlowMeterForAreaIndicators);
        }
    }
}
