using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace Influx.Flood
{
    /// <summary>
    /// List of standard indicators relative to flood monitoring.
    /// </summary>
    public class FloodIndicators : IIndicatorFactory
    {
        /// <summary>
        /// Gets relative to river level status by area indicator.
        /// </summary>
        public const string RiverLevelDifferencesAndStatusBySubareas = @"RiverLevelDifferencesAndStatusBySubareas";

        /// <summary>
        /// Gets situation indicator.
        /// </summary>
        public const string LevelDifferencesAndStatusBySubareas = @"LevelDifferencesAndStatusBySubareas";

        /// <summary>
        /// Gets the flow status by subareas indicator.
        /// </summary>
        public const string FlowDifferencesAndStatusBySubareas = @"FlowDifferencesAndStatusBySubareas";

        /// <summary>
        /// Gets the raw rain accumulation indicator (accumulated value over the computation period).
        /// </summary>
        public const string RawRainAccumulationBySubareas = @"RawRainAccumulationBySubareas";

        /// <summary>
        /// Gets the rain gauges rain accumulation indicator (accumulated value over the computation period).
        /// </summary>
        public const string RainGaugeAccumulationBySubareas = @"RainGaugeAccumulationBySubareas";

        /// <summary>
        /// Gets the river level meters entities of the area.
        /// </summary>
        /// <param name="instance">The computation instance e.g. a subarea instance.</param>
        /// <param name="context">Computation context.</param>
        /// <returns>Level meters entities.</returns>
        public static IEnumerable<InfluxEntity> GetEntitiesRiverLevelDifferencesAndStatusBySubareas(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            // Keeps only river-level meters that have a parent which is not a pumping station.
            // Unlike the other getters, the result is not turned into a list, so each enumeration
            // runs the hierarchy query again.
            return context
                .HierarchyService
                .GetDescendantsUsingDefaultHierarchyAndRightsFilter<LevelMeter>(instance.Id)
                .Where(n => n?.Parent != null && n.Parent is not IPumpingStation && (n.Type == SensorWithLevelType.RiverLevel))
                .Distinct();
        }

        /// <summary>
        /// Computes the river level differences and status indicator.
        /// </summary>
        /// <param name="instance">The entities computation instance.</param>
        /// <param name="context">Computation context.</param>
        /// <param name="additionalOptions">Additional column options.</param>
        /// <returns>Indicator result.</returns>
        public static async Task<TableValues> ComputeRiverLevelDifferencesAndStatusBySubareas(IEnumerable<InfluxEntity> instance, IIndicatorComputeContext context, TableOptions additionalOptions)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            // Rows follow entity order. Entities of any other type are skipped without error, so a
            // mixed list yields fewer rows than entities.
            List<TableRow> rows = new();
            foreach (var entity in instance)
            {
                if (entity is LevelMeter levelMeter)
                {
                    var creator = new LevelDifferenceAndStatusRowCreator(levelMeter, additionalOptions);
                    // Rows are built one at a time, each awaited before the next starts.
                    var row = await creator.CreateRowAsync(context.EndTime, context.SnapshotTime);
                    rows.Add(row);
                }
            }

            // Title layout matches the creator's row: the current value first, then one difference
            // per column option. Two options give three titles.
            var columnsTitles = new List<string> { FloodResources.Current };
            // ColumnOptions is not validated here and must be non-null.
            foreach (var columnOptions in additionalOptions.ColumnOptions)
            {
                columnsTitles.Add(columnOptions.Title);
            }

            return new TableValues(columnsTitles, rows);
        }

        /// <summary>
        /// Gets the sensors with level entities of the area.
        /// </summary>
        /// <param name="instance">The computation instance e.g. a subarea instance.</param>
        /// <param name="context">Computation context.</param>
        /// <returns>Sensors with level entities.</returns>
        public static IEnumerable<InfluxEntity> GetEntitiesLevelDifferencesAndStatusBySubareas(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            // Takes every sensor with level, not only river level, and still excludes children of
            // pumping stations. The result is materialized once.
            return context
                .HierarchyService
                .GetDescendantsUsingDefaultHierarchyAndRightsFilter<SensorWithLevel>(instance.Id)
                .Where(n => n != null && n.Parent != null && n.Parent is not IPumpingStation)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Computes the level differences and status indicator.
        /// </summary>
        /// <param name="instance">The entities computation instance.</param>
        /// <param name="context">Computation context.</param>
        /// <param name="additionalOptions">Additional column options.</param>
        /// <returns>Indicator result.</returns>
        public static async Task<TableValues> ComputeLevelDifferencesAndStatusBySubareas(IEnumerable<InfluxEntity> instance, IIndicatorComputeContext context, TableOptions additionalOptions)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            List<TableRow> rows = new();
            foreach (var entity in instance)
            {
                if (entity is SensorWithLevel sensorWithLevel)
                {
                    // Shares the river-level row creator, so the two tables have the same column
                    // layout.
                    var creator = new LevelDifferenceAndStatusRowCreator(sensorWithLevel, additionalOptions);
                    var row = await creator.CreateRowAsync(context.EndTime, context.SnapshotTime);
                    rows.Add(row);
                }
            }

            // Same layout as the river-level table: current value plus one column per option.
            var columnsTitles = new List<string> { FloodResources.Current };
            foreach (var columnOptions in additionalOptions.ColumnOptions)
            {
                columnsTitles.Add(columnOptions.Title);
            }

            return new TableValues(columnsTitles, rows);
        }

        /// <summary>
        /// Gets the FlowMeter entities of the area.
        /// </summary>
        /// <param name="instance">The computation instance e.g. a subarea instance.</param>
        /// <param name="context">Computation context.</param>
        /// <returns>FlowMeter entities.</returns>
        public static IEnumerable<InfluxEntity> GetEntitiesFlowDifferencesAndStatusBySubareas(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            // Flow meters anywhere below the area, excluding those without a parent or under a
            // pumping station.
            return context
                .HierarchyService
                .GetDescendantsUsingDefaultHierarchyAndRightsFilter<FlowMeter>(instance.Id)
                .Where(n => n != null && n.Parent != null && n.Parent is not IPumpingStation)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Computes the flow differences and status indicator.
        /// </summary>
        /// <param name="instance">The entities computation instance.</param>
        /// <param name="context">Computation context.</param>
        /// <param name="additionalOptions">Additional column options.</param>
        /// <returns>Indicator result.</returns>
        public static async Task<TableValues> ComputeFlowDifferencesAndStatusBySubareas(IEnumerable<InfluxEntity> instance, IIndicatorComputeContext context, TableOptions additionalOptions)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            List<TableRow> rows = new();
            foreach (var entity in instance)
            {
                if (entity is FlowMeter flowMeter)
                {
                    // Same row layout as the level tables: current flow plus one difference per
                    // option.
                    var creator = new FlowDifferenceAndStatusRowCreator(flowMeter, additionalOptions);
                    var row = await creator.CreateRowAsync(context.EndTime, context.SnapshotTime);
                    rows.Add(row);
                }
            }

            // Title layout matches the flow row: current value first, then one per column option.
            var columnsTitles = new List<string> { FloodResources.Current };
            foreach (var columnOptions in additionalOptions.ColumnOptions)
            {
                columnsTitles.Add(columnOptions.Title);
            }

            return new TableValues(columnsTitles, rows);
        }

        /// <summary>
        /// Gets the rain areas entities of the area.
        /// </summary>
        /// <param name="instance">The computation instance.</param>
        /// <param name="context">Computation context.</param>
        /// <returns>Rain areas entities.</returns>
        public static IEnumerable<InfluxEntity> GetEntitiesRawRainAccumulationBySubareas(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            // Only direct children in the default hierarchy, filtered by access rights, are taken,
            // not all descendants. Nodes without an entity are dropped before the type filter.
            var areas = context.HierarchyService
                .GetChildrenUsingAccessRights(StandardHierarchies.Default, instance.Id)
                .Where(n => n.Entity != null)
                .Select(n => n.Entity)
                .OfType<RainArea>()
                .Distinct()
                .ToList();
            // The area itself is appended last when it is a rain area, so its row follows those of
            // its children.
            if (instance is RainArea rainArea)
            {
                areas.Add(rainArea);
            }

            return areas;
        }

        /// <summary>
        /// Computes the raw rain accumulation indicator.
        /// </summary>
        /// <param name="instance">The entities computation instance.</param>
        /// <param name="context">Computation context.</param>
        /// <param name="additionalOptions">Additional column options.</param>
        /// <returns>Indicator result.</returns>
        public static async Task<TableValues> ComputeRawRainAccumulationBySubareas(IEnumerable<InfluxEntity> instance, IIndicatorComputeContext context, TableOptions additionalOptions)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            List<TableRow> rows = new();
            // The compute context's end time serves as the current time for every row.
            var currentTime = context.EndTime;
            foreach (var entity in instance)
            {
                if (entity is RainArea area)
                {
                    var creator = new RainAccumulationRowCreator(area, additionalOptions.ColumnOptions);
                    var row = await creator.CreateRowAsync(currentTime, context.SnapshotTime);
                    rows.Add(row);
                }
            }

            // No leading "current" column here; the titles match the column options one to one,
            // unlike the level and flow tables.
            var columnsTitles = new List<string>();
            foreach (var columnOptions in additionalOptions.ColumnOptions)
            {
                columnsTitles.Add(columnOptions.Title);
            }

            return new TableValues(columnsTitles, rows);
        }

        /// <summary>
        /// Gets the rain gauges entities of the area.
        /// </summary>
        /// <param name="instance">The computation instance.</param>
        /// <param name="context">Computation context.</param>
        /// <returns>Rain gauges entities.</returns>
        public static IEnumerable<InfluxEntity> GetEntitiesRainGaugeAccumulationBySubareas(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            // Rain gauges anywhere below the area, with no parent or pumping-station restriction.
            return context
                .HierarchyService
                .GetDescendantsUsingDefaultHierarchyAndRightsFilter<RainGauge>(instance.Id)
                .Where(n => n != null)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Computes the rain gauges accumulation indicator.
        /// </summary>
        /// <param name="instance">The entities computation instance.</param>
        /// <param name="context">Computation context.</param>
        /// <param name="additionalOptions">Additional column options.</param>
        /// <returns>Indicator result.</returns>
        public static async Task<TableValues> ComputeRainGaugeAccumulationBySubareas(IEnumerable<InfluxEntity> instance, IIndicatorComputeContext context, TableOptions additionalOptions)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            List<TableRow> rows = new();
            var currentTime = context.EndTime;
            foreach (var entity in instance)
            {
                if (entity is RainGauge rainGauge)
                {
                    // Like the raw rain table, the creator receives only the column options, not
                    // the ageing threshold.
                    var creator = new RainGaugeAccumulationRowCreator(rainGauge, additionalOptions.ColumnOptions);
                    var row = await creator.CreateRowAsync(currentTime, context.SnapshotTime).ConfigureAwait(false);
                    rows.Add(row);
                }
            }

            // Titles match the column options only, the same as the raw rain table.
            var columnsTitles = new List<string>();
            foreach (var columnOptions in additionalOptions.ColumnOptions)
            {
                columnsTitles.Add(columnOptions.Title);
            }

            return new TableValues(columnsTitles, rows);
        }

        /// <summary>
        /// Builds the indicators.
        /// </summary>
        /// <param name="indicatorManager">The indicator manager.</param>
        /// <param name="serviceProvider">Service provider.</param>
        public void Build(IIndicatorManager indicatorManager, IServiceProvider serviceProvider)
        {
            ValidationHelper.IsNotNull(indicatorManager);
            ValidationHelper.IsNotNull(serviceProvider);
            // Resolved once; each registration takes its unit quantity from it.
            var quantityService = serviceProvider.GetService<IQuantityService>();

            // All five indicators bind to IArea, so GetExtendedTableDataIndicator finds them only
            // for entities assignable to IArea. Name plus type must stay unique because that
            // lookup uses Single.
            indicatorManager.Register(ExtendedTableIndicator.Create<IArea>(
                RiverLevelDifferencesAndStatusBySubareas,
                LocalizableString.FromResource(() => FloodResources.RiverLevelDifferencesAndStatusBySubareas),
                quantityService.GetQuantity(StandardQuantities.Height),
                GetEntitiesRiverLevelDifferencesAndStatusBySubareas,
                ComputeRiverLevelDifferencesAndStatusBySubareas
            ));

            indicatorManager.Register(ExtendedTableIndicator.Create<IArea>(
                LevelDifferencesAndStatusBySubareas,
                LocalizableString.FromResource(() => FloodResources.LevelDifferencesAndStatusBySubareas),
                quantityService.GetQuantity(StandardQuantities.Height),
                GetEntitiesLevelDifferencesAndStatusBySubareas,
                ComputeLevelDifferencesAndStatusBySubareas
            ));

            indicatorManager.Register(ExtendedTableIndicator.Create<IArea>(
                FlowDifferencesAndStatusBySubareas,
                LocalizableString.FromResource(() => FloodResources.FlowDifferencesAndStatusBySubareas),
                quantityService.GetQuantity(StandardQuantities.FlowRate),
                GetEntitiesFlowDifferencesAndStatusBySubareas,
                ComputeFlowDifferencesAndStatusBySubareas
            ));

            indicatorManager.Register(ExtendedTableIndicator.Create<IArea>(
                RawRainAccumulationBySubareas,
                LocalizableString.FromResource(() => FloodResources.RawRainAccumulationBySubareas),
                quantityService.GetQuantity(StandardQuantities.RainfallDepth),
                GetEntitiesRawRainAccumulationBySubareas,
                ComputeRawRainAccumulationBySubareas
            ));

            indicatorManager.Register(ExtendedTableIndicator.Create<IArea>(
                RainGaugeAccumulationBySubareas,
                LocalizableString.FromResource(() => FloodResources.RainGaugeAccumulationBySubareas),
                quantityService.GetQuantity(StandardQuantities.RainfallDepth),
                GetEntitiesRainGaugeAccumulationBySubareas,
                ComputeRainGaugeAccumulationBySubareas
            ));
        }
    }
}
