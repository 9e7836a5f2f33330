using RallavikSystems.Influx.Client;
using RallavikSystems.Influx.Indicators;
using RallavikSystems.Influx;


namespace Influx.Flood;

public delegate Task<TableValues> IndicatorExtendedTableComputeDelegate(
        object instance, IIndicatorComputeContext context, TableOptions additionalOptions);


public delegate IEnumerable<InfluxEntity> IndicatorExtendedTableGetEntitiesDelegate(
        object instance, IIndicatorComputeContext context);
