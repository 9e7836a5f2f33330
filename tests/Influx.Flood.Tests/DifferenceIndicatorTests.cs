/*
 * Checks the three difference indicators: which sensors each one lists, and how the current value
 * and each column's difference and status are worked out. Each row reads as the name, then the
 * current value, then one difference per column; "-" means no difference could be formed, and an
 * empty cell means no usable current value.
 */
namespace Influx.Flood.Tests;

public class DifferenceIndicatorTests
{
    /// <summary>
    /// RP and FP belong to pumping station PS, so no difference indicator should list them.
    /// </summary>
    private const string Network = """
        area A -
        pumpingstation PS A
        levelmeter R1 A RiverLevel
        levelmeter R2 A RiverLevel
        levelmeter B A Reservoir
        levelmeter RP PS RiverLevel
        flowmeter F1 A
        flowmeter FP PS
        threshold R1 level Warning >= 2.5
        threshold R1 level Danger >= 3
        sample R1 level 2026-12-10T09:00Z 2.0
        sample R1 level 2026-12-10T12:00Z 2.6
        sample R1 modellevel 2026-12-10T15:00Z 3.2 forecast
        sample R2 level 2026-12-10T12:00Z 1.0
        sample B level 2026-12-10T12:00Z 4.0
        sample RP level 2026-12-10T12:00Z 0.5
        threshold F1 flow Warning > 40
        sample F1 flow 2026-12-10T09:00Z 25
        sample F1 flow 2026-12-10T12:00Z 31
        sample F1 modelflow 2026-12-10T15:00Z 45 forecast
        sample FP flow 2026-12-10T12:00Z 5
        """;

    [Fact]
    public async Task RiverLevelDifferences_ShowRiverLevelMetersOutsidePumpingStations()
    {
        var rows = await Flood.Start(Network).Rows(Flood.DataSource(FloodIndicators.RiverLevelDifferencesAndStatusBySubareas, "-3h", "+3h"));

        // Three hours back the difference is 2.6 − 2.0 = 0.6. Three hours ahead it is the 3.2
        // forecast minus 2.6, also 0.6, but with Danger because 3.2 ≥ 3. R2 has only one sample,
        // so both of its differences are "-".
        Assert.Equal(["R1 | 2.6 m (Warning) | 0.6 mCE (Warning) | 0.6 mCE (Danger)", "R2 | 1 m (Normal) | - | -"], rows);
    }

    [Fact]
    public async Task LevelDifferences_ShowAllSensorsWithLevelOutsidePumpingStations()
    {
        var rows = await Flood.Start(Network).Rows(Flood.DataSource(FloodIndicators.LevelDifferencesAndStatusBySubareas, "-3h", "+3h"));

        // Reservoir B joins here because this indicator takes every level sensor, not only river
        // ones.
        Assert.Equal(["R1 | 2.6 m (Warning) | 0.6 mCE (Warning) | 0.6 mCE (Danger)", "R2 | 1 m (Normal) | - | -", "B | 4 m (Normal) | - | -"], rows);
    }

    [Fact]
    public async Task FlowDifferences_ShowFlowMetersOutsidePumpingStationsInTheirOwnQuantity()
    {
        var rows = await Flood.Start(Network).Rows(Flood.DataSource(FloodIndicators.FlowDifferencesAndStatusBySubareas, "-3h", "+3h"));

        // The differences are 31 − 25 = 6 and 45 − 31 = 14. The 45 forecast exceeds the threshold
        // of 40, which gives the forecast column Warning.
        Assert.Equal(["F1 | 31 m3/s (Normal) | 6 m3/s (Normal) | 14 m3/s (Warning)"], rows);
    }

    [Fact]
    public async Task CurrentValue_FallsBackToTheModelWhenTheObservedOneIsTooOld_ElseTheRowIsEmpty()
    {
        var host = Flood.Start("""
            area A -
            levelmeter S1 A RiverLevel
            levelmeter S2 A RiverLevel
            levelmeter S3 A RiverLevel
            sample S1 level 2026-12-10T08:00Z 1.1
            sample S1 modellevel 2026-12-10T10:30Z 1.3
            sample S1 modellevel 2026-12-10T11:00Z 1.4
            sample S2 level 2026-12-10T08:00Z 1.1
            sample S2 modellevel 2026-12-10T09:00Z 1.2
            """);

        // Flood.DataSource sets the ageing threshold to two hours.
        var rows = await host.Rows(Flood.DataSource(FloodIndicators.LevelDifferencesAndStatusBySubareas, "-3h"));

        // S1's 08:00 reading is four hours old, so the modelled 1.4 at 11:00 is used. The 0.22
        // equals 1.4 − 1.18, where 1.18 is the value at 09:00 on the line from 1.1 at 08:00 to 1.3
        // at 10:30. S2's newest sample is three hours old and S3 has none, so their cells are
        // empty.
        Assert.Equal(["S1 | 1.4 m (Normal) | 0.22 mCE (Normal)", "S2 |  | ", "S3 |  | "], rows);
    }

    [Fact]
    public async Task Difference_InterpolatesBetweenSamples_WithTheWorstStatusOverTheRange_AndIsEmptyWithoutASampleBefore()
    {
        var host = Flood.Start("""
            area A -
            levelmeter S A RiverLevel
            threshold S level Danger >= 3
            sample S level 2026-12-10T08:00Z 2.0
            sample S level 2026-12-10T10:00Z 3.0
            sample S level 2026-12-10T12:00Z 2.0
            """);

        var rows = await host.Rows(Flood.DataSource(FloodIndicators.LevelDifferencesAndStatusBySubareas, "-3h", "-6h"));

        // For -3h the target time is 09:00, midway between 2.0 and 3.0, so the value there is 2.5
        // and the difference is 2.0 − 2.5 = −0.5. The column takes Danger from the 3.0 reading at
        // 10:00. For -6h the target time is 06:00, before the first sample, so the cell is "-".
        Assert.Equal(["S | 2 m (Normal) | -0.5 mCE (Danger) | -"], rows);
    }
}
