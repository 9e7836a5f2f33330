/*
 * Checks what starting FloodModule registers: the five table indicators in a fixed order, a cell
 * converter, the client module name and the weir intrusion tag. A one-weir network is enough for
 * all four checks.
 */
using FendaVia.Influx.Client;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Module;
using FendaVia.Influx.Tags;
using Influx.Flood.Client;

namespace Influx.Flood.Tests;

public class FloodModuleTests
{
    [Fact]
    public async Task Start_RegistersIndicatorsCellConverterClientModuleNameAndWeirTagGetter()
    {
        var host = Flood.Start("area A -\nweir W A\nsample W intrusion 2026-12-10T11:00Z 1");

        var indicators = host.GetService<IIndicatorManager>().Store.OfType<ExtendedTableIndicator>().ToList();
        // The order is part of the check, and indicators[4] relies on it to reach the rain gauge
        // indicator.
        Assert.Equal(
            [
                FloodIndicators.RiverLevelDifferencesAndStatusBySubareas, FloodIndicators.LevelDifferencesAndStatusBySubareas,
                FloodIndicators.FlowDifferencesAndStatusBySubareas, FloodIndicators.RawRainAccumulationBySubareas,
                FloodIndicators.RainGaugeAccumulationBySubareas,
            ],
            indicators.Select(i => i.Name));
        Assert.Equal("Somme pluvio par secteur", indicators[4].Title.ToString());

        var row = new ExtendedTableRow("R", Guid.NewGuid());
        // The row holds one valued Warning entry and one null entry with status None.
        row.AddValuesWithStatus(null!, ValueWithStatus.Create(1, MapPushpinStatus.Warning), ValueWithStatus.Create(null, MapPushpinStatus.None));
        var cells = (await host.GetService<ClientTableValueConverter>().ConvertAsync(new TableValues(["a", "b"], [row]))).Rows[0].Cells;
        Assert.Equal(MapPushpinStatus.Warning, Assert.IsType<ExtendedClientTableCell>(cells[0]).Status);
        // The Warning value comes back as a status cell, and the null None value as a plain cell.
        Assert.IsType<ClientTableCell>(cells[1]);

        // ClientModuleNames is static, so the check reads it directly rather than through the
        // host.
        Assert.Contains("FloodModule", ModuleRegistrationMediator.ClientModuleNames);

        var tags = host.GetService<IEntityExtraInformationsService>().GetTags(host.EntityStore.Entities, InfluxHost.ParseTime(Flood.Time));
        // The intrusion state 1 at 11:00 is the last one before the query time, so W is tagged.
        Assert.Equal(("W", "HasActiveIntrusion"), Assert.Single(tags.Select(t => (t.Entity.Name, t.Tag))));
    }
}
