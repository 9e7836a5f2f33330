/*
 * Shared constants for this assembly: data-contract namespaces reused from the core Influx
 * constants, a trace-source factory, and hourly and daily aggregation periods.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;

namespace Influx.Flood;

[ExcludeFromCodeCoverage]
static class Consts
{
    public const string DataContractNamespace = global::FendaVia.Influx.Consts.DataContractNamespace;
    public const string ClientDataContractNamespace = global::FendaVia.Influx.Consts.ClientDataContractNamespace;

    public static TraceSource CreateTraceSource()
    {
        // The trace source is built from this class's namespace string through the Create
        // extension.
        return typeof(Consts).Namespace.Create();
    }


    public static TimeSpan DefaultAggregationPeriod => TimeSpan.FromHours(1);

    public static TimeSpan DailyAggregationPeriod => TimeSpan.FromDays(1);
}
