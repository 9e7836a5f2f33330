/*
 * Builds one table row for a rain area that holds, for each column, the sum of valid rain samples
 * inside that column's window around the current time. A single hindcast-and-forecast query covers
 * the widest observed and forecast horizons of all columns. Each column then filters those samples
 * down to its own window. When the area has no raw rain series or the query returns nothing, every
 * column is null and no quantity is set.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;

namespace Influx.Flood;

public class RainAccumulationRowCreator(RainArea rainArea, ColumnOptions[] columnsOptions) : IRowCreator
{
    public async Task<TableRow> CreateRowAsync(DateTime currentTime, DateTime? snapshotTime)
    {
        var rainTimeSeries = rainArea.GetRawRainTimeSeries();

        if (rainTimeSeries == null)
        {
            return CreateEmptyRow();
        }

        var maximumForecastHorizonTimeSpan = columnsOptions.Select(x => x.ForecastHorizon).Max();

        var maximumObservedHorizon = columnsOptions.Select(x => x.ObservedHorizon).Max();

        // Get all data from the last observed to the last forecasted sample.
        var gridTimeSeriesDataSamples = await rainTimeSeries.GetHindcastAndForecastDataSamplesAsync(currentTime.Subtract(maximumObservedHorizon), currentTime.Add(maximumForecastHorizonTimeSpan), currentTime, false, TimeSeriesExtensionQueryFlags.None, snapshotTime).ConfigureAwait(false);

        var rainAccumulations = new List<double?>();
        if (gridTimeSeriesDataSamples == null || gridTimeSeriesDataSamples.Length < 1)
        {
            return CreateEmptyRow();
        }
        // Example: ObservedHorizon 1 h and ForecastHorizon 2 h at 12:00 sum the samples from 11:00
        // to 14:00, with both ends included.
        foreach (var option in columnsOptions)
        {
            // Calculate the accumulated values from the rain time series :
            var samples = gridTimeSeriesDataSamples.Where(d => d.IsValidAndNotMissing()).Where(d => d.Time >= currentTime.Subtract(option.ObservedHorizon) && d.Time <= currentTime.Add(option.ForecastHorizon));

            // A window with no sample gives null, not zero, so missing data stays distinct from no
            // rain.
            if (samples == null || samples.Count() == 0)
            {
                rainAccumulations.Add(null);
            }
            else
            {
                var accumulatedRain = samples.Sum(d => d.Value);
                rainAccumulations.Add(accumulatedRain);
            }
        }
        var tableRow = new TableRow(rainArea.Name);
        tableRow.AddValues(rainTimeSeries.Quantity, rainAccumulations.ToArray());

        return tableRow;
    }

    private TableRow CreateEmptyRow()
    {
        var list = new List<double?>(columnsOptions.Length);
        foreach (var option in columnsOptions)
        {
            list.Add(null);
        }
        var tableRow = new TableRow(rainArea.Name);
        tableRow.AddValues(null, list.ToArray());
        return tableRow;
    }
}
