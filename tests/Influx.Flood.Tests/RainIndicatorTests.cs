/*
 * Checks the two rain accumulation indicators. Each column sums the valid samples between the
 * query time and its horizon, and gauges do not count samples after the query time.
 */
namespace Influx.Flood.Tests;

public class RainIndicatorTests
{
    /// <summary>
    /// The "missing" samples must be skipped. G2's only sample, like some of RA1's, lies after
    /// noon.
    /// </summary>
    private const string Network = """
        area A -
        rainarea RA1 A
        rainarea RA2 A
        rainarea RA3 RA1
        raingauge G1 A
        raingauge G2 RA1
        sample RA1 rain 2026-12-10T05:00Z 8
        sample RA1 rain 2026-12-10T06:00Z 4
        sample RA1 rain 2026-12-10T11:00Z 2
        sample RA1 rain 2026-12-10T11:30Z missing
        sample RA1 rain 2026-12-10T12:00Z 1
        sample RA1 rain 2026-12-10T13:00Z 3 forecast
        sample RA1 rain 2026-12-10T15:00Z 5 forecast
        sample RA1 rain 2026-12-10T16:00Z 7 forecast
        sample G1 precipitation 2026-12-10T05:00Z 8
        sample G1 precipitation 2026-12-10T06:00Z 4
        sample G1 precipitation 2026-12-10T11:00Z 2
        sample G1 precipitation 2026-12-10T11:30Z missing
        sample G1 precipitation 2026-12-10T12:00Z 1
        sample G1 precipitation 2026-12-10T13:00Z 3
        sample G2 precipitation 2026-12-10T13:00Z 3
        """;

    [Fact]
    public async Task RawRainAccumulation_SumsTheValidObservedAndForecastSamplesOfEachColumn()
    {
        var rows = await Flood.Start(Network).Rows(Flood.DataSource(FloodIndicators.RawRainAccumulationBySubareas, "-1h", "-6h", "+3h"));

        // For -1h the sum is 2 + 1 = 3, with the missing 11:30 sample skipped. For -6h it is 4 + 2
        // + 1 = 7, leaving out 05:00. For +3h it is 1 + 3 + 5 = 9, leaving out 16:00. RA2 has no
        // samples, so its cells are empty.
        Assert.Equal(["RA1 | 3 mm | 7 mm | 9 mm", "RA2 |  |  | "], rows);
    }

    [Fact]
    public async Task RawRainAccumulation_OfARainArea_AddsTheRainAreaItself()
    {
        var rows = await Flood.Start(Network).Rows(Flood.DataSource(FloodIndicators.RawRainAccumulationBySubareas, "-1h"), "RA1");

        // Queried on RA1, the table lists subarea RA3 first and RA1 itself last.
        Assert.Equal(["RA3 | ", "RA1 | 3 mm"], rows);
    }

    [Fact]
    public async Task RainGaugeAccumulation_SumsTheValidSamplesUpToTheQueryTime()
    {
        var rows = await Flood.Start(Network).Rows(Flood.DataSource(FloodIndicators.RainGaugeAccumulationBySubareas, "-1h", "-6h", "+3h"));

        // The +3h column gives only 1 mm because G1's 13:00 sample lies after the query time. G2's
        // only sample lies after it too, so G2's cells are empty.
        Assert.Equal(["G1 | 3 mm | 7 mm | 1 mm", "G2 |  |  | "], rows);
    }
}
