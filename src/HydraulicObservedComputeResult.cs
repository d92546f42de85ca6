/*
 * Holds the observed hydraulic result for one area, result type and time span, with an optional
 * sequence of samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.AreaHydraulicIndicators
{
    internal record HydraulicObservedComputeResult : HydraulicComputeResultBase
    {
        public HydraulicObservedComputeResult(IArea area, string type, DateTime start, DateTime end)
        {
            Area = area;
            Start = start;
            End = end;
            // Starts from an empty sequence, so a result built without samples can still be
            // enumerated.
            Samples = Enumerable.Empty<DataSample<double>>();
            Type = type;
        }

        /// <summary>
        /// Chains to the first constructor for the shared fields, then replaces the empty default
        /// with the given samples.
        /// </summary>
        public HydraulicObservedComputeResult(IArea area, string type, DateTime start, DateTime end,
            IEnumerable<DataSample<double>> samples) : this(area, type, start, end)
        {
            Samples = samples;
        }
    }
}
