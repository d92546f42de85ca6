/*
 * Creates the hydraulic attached series for catchments, collection systems and catchment
 * collection areas during auto-configuration. Configure looks up the volume and flow-rate standard
 * quantities once, then hands each group of entities to RegisterAttachedSeries. That method gives
 * every entity whose hydraulic attached property has a flow two flow series and two volume series.
 * Existing series are reused, and their source and quantity are set only where they are not
 * configured yet, so running it again keeps values that are already configured.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.AutoConfigurators;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.AreaHydraulicIndicators;

public sealed class AreaAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    /// <summary>
    /// These tags are passed to GetOrCreateAttachedSeries to name the four series of each entity.
    /// They are internal so that other code in the assembly can refer to the same series.
    /// </summary>
    internal static readonly string InflowsTag = "Inflows";
    internal static readonly string OutflowsTag = "Outflows";
    internal static readonly string AreaIncomingVolumeTag = "AreaIncomingVolume";
    internal static readonly string AreaOutgoingVolumeTag = "AreaOutgoingVolume";

    public void Configure(IAutoConfigurationVersionContext context)
    {
        var catchments = context.Entities.OfType<Catchment>();
        var collectionSystems = context.Entities.OfType<CollectionSystemBase>();
        var collectionAreas = context.Entities.OfType<CatchmentCollectionArea>();

        var volumeQuantity = context.GetQuantity(StandardQuantities.Volume);
        var flowQuantity = context.GetQuantity(StandardQuantities.FlowRate);
        // If either quantity is missing from the context, no series are created for any entity,
        // because every series needs one of the two quantities.
        if (volumeQuantity == null || flowQuantity == null)
        {
            return;
        }

        RegisterAttachedSeries(context, catchments, volumeQuantity, flowQuantity);
        RegisterAttachedSeries(context, collectionSystems, volumeQuantity, flowQuantity);
        RegisterAttachedSeries(context, collectionAreas, volumeQuantity, flowQuantity);
    }

    private void RegisterAttachedSeries(IAutoConfigurationVersionContext context, IEnumerable<InfluxEntity> entities,
        StandardQuantity volumeQuantity, StandardQuantity flowQuantity)
    {
        foreach (var entity in entities)
        {
            var attach = entity.GetAttachedProperty<HydraulicAttachedProperty>();
            // Entities without the hydraulic attached property, or whose HasAnyFlow is false, get
            // no series.
            if (attach != null && attach.HasAnyFlow)
            {
                // flows
                context.GetOrCreateAttachedSeries(entity, InflowsTag, HydraulicResources.Inflow)
                    .AssignModelSourceIfNotConfigured()
                    .AssignStandardQuantityIfNotConfigured(flowQuantity);
                context.GetOrCreateAttachedSeries(entity, OutflowsTag, HydraulicResources.Outflow)
                    .AssignModelSourceIfNotConfigured()
                    .AssignStandardQuantityIfNotConfigured(flowQuantity);

                // volume
                context
                    .GetOrCreateAttachedSeries(entity, AreaIncomingVolumeTag,
                        HydraulicResources.IncomingVolume)
                    .AssignModelSourceIfNotConfigured()
                    .AssignStandardQuantityIfNotConfigured(volumeQuantity);
                context
                    .GetOrCreateAttachedSeries(entity, AreaOutgoingVolumeTag,
                        HydraulicResources.OutgoingVolume)
                    .AssignModelSourceIfNotConfigured()
                    .AssignStandardQuantityIfNotConfigured(volumeQuantity);
            }
        }
    }
}
