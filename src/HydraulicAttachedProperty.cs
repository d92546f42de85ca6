/*
 * Attaches two persisted lists of flow meters, inflows and outflows, to an area. The public lists
 * read through to protected entity collections, and those collections are what gets serialized and
 * persisted.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace FendaVia.Influx.AreaHydraulicIndicators
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/areahydraulicindicators/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResources), "HydraulicSettings")]
    public class HydraulicAttachedProperty : AttachedProperty<IArea>
    {
        #region ctor
        public HydraulicAttachedProperty()
        {
            // Both collections are created here so that Inflows, Outflows and HasAnyFlow have a
            // collection to read on a newly constructed instance.
            InflowsCollection = new();
            OutflowsCollection = new();
        }
        #endregion

        #region properties
        public IList<FlowMeter> Inflows => InflowsCollection.Collection;
        public IList<FlowMeter> Outflows => OutflowsCollection.Collection;
        /// <summary>
        /// True when either list holds at least one meter; for example, zero inflows and one
        /// outflow gives true.
        /// </summary>
        public bool HasAnyFlow => InflowsCollection.Collection.Count > 0 || OutflowsCollection.Collection.Count > 0;
        #endregion

        #region private data members

        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResources), "Inflow")]
        [DataMember(Name = nameof(Inflows))]
        protected EntityCollection<FlowMeter> InflowsCollection { get;  set; }

        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResources), "Outflow")]
        [DataMember(Name = nameof(Outflows))]
        protected EntityCollection<FlowMeter> OutflowsCollection { get;  set; }
        #endregion
    }
}
