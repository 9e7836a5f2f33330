/*
 * A serializable table data source that names an extended table indicator and holds per-column
 * options, a sample-ageing threshold and entity-type filters. GetDataAsync asks the indicator
 * manager for the table of the queried entity at the query time, then converts it into client
 * table values. Only the indicator identifier goes into the XML configuration; the other settings
 * travel through the data contract.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Linq;
using FendaVia.Em2s;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Indicators;

namespace Influx.Flood;

[DataContract(Namespace = Consts.ClientDataContractNamespace)]
[KnownType(typeof(ColumnOptions))]
public class ExtendedTableIndicatorDataSource : TableDataSource
{
    [DataMember(Name = "indicatorIdentifier")]
    public string IndicatorIdentifier { get; set; }

    [DataMember(Name = "sampleAgeingThreshold")]
    public TimeSpan SampleAgeingThreshold { get; set; }

    [DataMember(Name = "columnsOptions")]
    public ColumnOptions[] ColumnsOptions { get; set; }

    [DataMember(Name = "entityTypesWithFilter")]
    public List<EntityTypesWithFilter> EntityTypesWithFilter { get; set; }


    public ExtendedTableIndicatorDataSource()
    {
    }

    /// <summary>
    /// Only the indicator's name is copied; columns, threshold and filters stay unset.
    /// </summary>
    public ExtendedTableIndicatorDataSource(TableIndicator indicator)
    {
        IndicatorIdentifier = indicator.Name;
    }


    public override async Task<ClientTableValues> GetDataAsync(IInfluxDataSourceContext context, WebDataQuery<TableDataSource> query)
    {
        // The column options and ageing threshold are packed into a TableOptions for the
        // indicator, while the filter list is passed on separately.
        var tableValues =
            await context.GetService<IIndicatorManager>().GetExtendedTableDataIndicator(context, IndicatorIdentifier,
                query.EntityId.Value, query.TimeContext.Time, EntityTypesWithFilter, new TableOptions()
                {
                    ColumnOptions = ColumnsOptions,
                    SampleAgeingThreshold = SampleAgeingThreshold
                }).ConfigureAwait(false);

        return await context.GetService<ClientTableValueConverter>().ConvertAsync(tableValues);
    }

    protected override void SerializeConfiguration(XElement configuration)
    {
        base.SerializeConfiguration(configuration);

        // Stored as the "Indicator" attribute, which DeserializeConfiguration reads back.
        configuration.AddAttribute("Indicator", IndicatorIdentifier);
    }

    protected override void DeserializeConfiguration(XElement configuration)
    {
        base.DeserializeConfiguration(configuration);

        // The explicit string cast of XAttribute yields null when the attribute is absent.
        IndicatorIdentifier = (string)configuration.Attribute("Indicator");
    }
}
