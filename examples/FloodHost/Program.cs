// The host's part for FloodModule: starts it on the Influx platform stand-in, loads a network,
// queries an extended table data source for an area at a time and prints the table and the entities' tags.
// Usage: FloodHost NETWORK DATASOURCE AREA TIME
using System.Runtime.Serialization.Json;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Tags;
using Influx.Flood;
using Influx.Flood.Client;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: FloodHost NETWORK DATASOURCE AREA TIME");
    return 2;
}

var host = new InfluxHost();
host.Start<FloodModule>();
using (var network = File.OpenText(args[0]))
    host.LoadNetwork(network);

ExtendedTableIndicatorDataSource dataSource;
using (var json = File.OpenRead(args[1]))
    dataSource = (ExtendedTableIndicatorDataSource)new DataContractJsonSerializer(typeof(ExtendedTableIndicatorDataSource)).ReadObject(json)!;

var time = InfluxHost.ParseTime(args[3]);
ClientTableValues table;
try
{
    table = await host.QueryAsync(dataSource, args[2], time);
}
catch (Exception exception)
{
    Console.Error.WriteLine(exception.Message);
    return 1;
}

Console.WriteLine(host.GetService<IIndicatorManager>().Store.First(i => i.Name == dataSource.IndicatorIdentifier).Title);
Console.WriteLine(string.Join(" | ", table.ColumnTitles.Prepend("")));
foreach (var row in table.Rows)
    Console.WriteLine(string.Join(" | ", row.Cells.Select(c => c is ExtendedClientTableCell e ? $"{c.Text} ({e.Status})" : c.Text).Prepend(row.Name)));

foreach (var (entity, tag) in host.GetService<IEntityExtraInformationsService>().GetTags(host.EntityStore.Entities, time))
    Console.WriteLine($"tag {entity.Name} {tag}");
return 0;
