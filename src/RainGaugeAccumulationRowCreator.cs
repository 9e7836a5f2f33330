/*
 * Builds one row for a rain gauge, carrying the gauge's name and id, with the sum of valid
 * precipitation samples inside each column's window. Samples are fetched once, starting the widest
 * observed horizon before the current time and ending at the current time. Because the query stops
 * at the current time, a column's forecast horizon adds nothing beyond what it returned. A missing
 * precipitation series or an empty result gives a row of nulls with no quantity.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;

namespace Influx.Flood;

public class RainGaugeAccumulationRowCreator(RainGauge rainGauge, ColumnOptions[] columnsOptions) : IRowCreator
{
    public async Task<TableRow> CreateRowAsync(DateTime currentTime, DateTime? snapshotTime)
    {
        if (rainGauge.PrecipitationTimeSeries == null)
        {
            return CreateEmptyRow();
        }

        var maximumObservedHorizon = columnsOptions.Select(x => x.ObservedHorizon).Max();

        var samples = await rainGauge.PrecipitationTimeSeries.GetValidDataSamplesAsync(currentTime.Subtract(maximumObservedHorizon), currentTime, false, TimeSeriesExtensionQueryFlags.None, snapshotTime).ConfigureAwait(false);

        if (samples == null || samples.Length < 1)
        {
            return CreateEmptyRow();
        }

        var rainAccumulations = new List<double?>();
        foreach (var option in columnsOptions)
        {
            // Calculate the accumulated values from the rain time series :
            var validSamples = samples.Where(d => d.IsValidAndNotMissing()).Where(d => d.Time >= currentTime.Subtract(option.ObservedHorizon) && d.Time <= currentTime.Add(option.ForecastHorizon));

            // A column with no samples in its window gets null rather than zero.
            if (validSamples == null || validSamples.Count() == 0)
            {
                rainAccumulations.Add(null);
            }
            else
            {
                var accumulatedRain = validSamples.Sum(d => d.Value);
                rainAccumulations.Add(accumulatedRain);
            }
        }
        var tableRow = new ExtendedTableRow(rainGauge.Name, rainGauge.Id);
        tableRow.AddValues(rainGauge.PrecipitationTimeSeries.Quantity, rainAccumulations.ToArray());
        return tableRow;
    }

    /// <summary>
    /// The empty row keeps the gauge's name and id, so it is still identified when there is no
    /// data.
    /// </summary>
    private TableRow CreateEmptyRow()
    {
        var tableRow = new ExtendedTableRow(rainGauge.Name, rainGauge.Id);
        var list = new List<double?>(columnsOptions.Length);
        foreach (var option in columnsOptions)
        {
            list.Add(null);
        }

        tableRow.AddValues(null, list.ToArray());
        return tableRow;
    }
}
