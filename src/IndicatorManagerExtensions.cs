using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;

namespace Influx.Flood
{
    /// <summary>
    /// Extensions methods for <see cref="IIndicatorManager" />.
    /// </summary>
    public static class IndicatorManagerExtensions
    {
        /// <summary>
        /// Gets the data of an extended table indicator.
        /// </summary>
        /// <param name="indicatorManager">The indicator manager.</param>
        /// <param name="datasourceContext">The data source context.</param>
        /// <param name="indicatorName">The indicator name.</param>
        /// <param name="entityId">The identifier of the source entity.</param>
        /// <param name="time">The computation time.</param>
        /// <param name="entityTypesWithFilter">The entity types with their filters.</param>
        /// <param name="additionalOptions">Additional column options.</param>
        /// <returns>Indicator result as a table.</returns>
        public static Task<TableValues> GetExtendedTableDataIndicator(
            this IIndicatorManager indicatorManager,
            IInfluxDataSourceContext datasourceContext,
            string indicatorName,
            Guid entityId,
            DateTime time,
            List<EntityTypesWithFilter> entityTypesWithFilter,
            TableOptions additionalOptions
            )
        {
            // Type of the concrete entity decides which registered indicator applies.
            var entity = datasourceContext.EntityStore.GetEntity(entityId);
            var entityType = entity.GetType();
            // Single throws when no extended table indicator with this name accepts the entity's
            // type, or when more than one does.
            var indicator = indicatorManager.Store.OfType<ExtendedTableIndicator>().Single(i => i.Name == indicatorName && i.ObjectType.IsAssignableFrom(entityType));
            // The same time is passed for both context times, so the indicator computes at a
            // single instant.
            var context = new IndicatorComputeContext(datasourceContext, indicator, time, time);
            // GetDataAsync is not async, so entity lookup and filtering run and may throw before a
            // task is returned.
            return indicator.GetDataAsync(entity, context, entityTypesWithFilter, additionalOptions);
        }
    }
}
