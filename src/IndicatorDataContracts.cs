/*
 * Per-column table options serialized for the client: a title plus observed and forecast time
 * horizons.
 */
using System;
using System.Runtime.Serialization;

namespace Influx.Flood;

[DataContract(Namespace = Consts.ClientDataContractNamespace)]
public class ColumnOptions
{
    [DataMember(Name = "title")]
    public string Title { get; set; }

    [DataMember(Name = "observedHorizon")]
    public TimeSpan ObservedHorizon { get; set; }

    [DataMember(Name = "forecastHorizon")]
    public TimeSpan ForecastHorizon { get; set; }
}
