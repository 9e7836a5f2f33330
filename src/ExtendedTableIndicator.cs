/*
 * Builds table indicators from two steps: one finds the entities belonging to an object, the other
 * computes table values for those entities. GetDataAsync runs them in order and narrows the entity
 * list by entity-type filters in between, so the compute step only sees filtered entities.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using JetBrains.Annotations;
using FendaVia.Em2s;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Indicators;

namespace Influx.Flood;

/// <summary>
/// delegate allows to get the entities of a given object
/// </summary>
public delegate IEnumerable<InfluxEntity> IndicatorExtendedTableGetEntitiesDelegate(object o, IIndicatorComputeContext context);

/// <summary>
/// delegate allows to compute an indicator for a given object
/// </summary>
public delegate Task<TableValues> IndicatorExtendedTableComputeDelegate(IEnumerable<InfluxEntity> entities, IIndicatorComputeContext context, TableOptions additionalOptions);

[DebuggerDisplay("{Name} : {ObjectType}")]
public sealed class ExtendedTableIndicator : Indicator
{
    /// <summary>
    /// Takes the object as untyped; Create supplies a wrapper that casts it to the registered type.
    /// </summary>
    private readonly IndicatorExtendedTableGetEntitiesDelegate getEntitiesMethod;
    private readonly IndicatorExtendedTableComputeDelegate indicatorMethod;

    private ExtendedTableIndicator([NotNull] Type objectType,
        [NotNull] string identifier,
        [NotNull] LocalizableString title,
        [NotNull] IndicatorExtendedTableGetEntitiesDelegate getEntitiesMethod,
        [NotNull] IndicatorExtendedTableComputeDelegate indicatorMethod)
        : base(objectType, identifier, title)
    {
        this.getEntitiesMethod = getEntitiesMethod;
        this.indicatorMethod = indicatorMethod;

        // Both delegates are checked here, after they are stored.
        indicatorMethod.IsNotNull();
        getEntitiesMethod.IsNotNull();
    }

    /// <summary>
    /// Wraps strongly typed callbacks into the untyped delegates. The first wrapper casts the
    /// object to T, so calling GetDataAsync with an instance of another type throws an
    /// InvalidCastException. Quantity is set through the object initializer, after the base
    /// constructor has run.
    /// </summary>
    public static ExtendedTableIndicator Create<T>(
        [NotNull] string identifier,
        [NotNull] LocalizableString name,
        [NotNull] Quantity quantity,
        [NotNull] Func<T, IIndicatorComputeContext, IEnumerable<InfluxEntity>> getEntitiesMethod,
        [NotNull] Func<IEnumerable<InfluxEntity>, IIndicatorComputeContext, TableOptions, Task<TableValues>> indicatorMethod)
    {
        return new ExtendedTableIndicator(typeof(T), identifier, name,
            (o, context) => getEntitiesMethod((T)o, context),
            (entities, context, additionalOptions) => indicatorMethod(entities, context, additionalOptions))
        {
            Quantity = quantity,
        };
    }

    /// <summary>
    /// Gets the object's entities, applies any filters, then passes the result and the options on
    /// to the compute callback, returning its task without awaiting it.
    /// </summary>
    public Task<TableValues> GetDataAsync(object instance, IIndicatorComputeContext context, List<EntityTypesWithFilter> entityTypeWithFilter, TableOptions additionalOptions)
    {
        var entities = getEntitiesMethod(instance, context);
        var filteredEntities = FilterEntities(entities, entityTypeWithFilter);

        return indicatorMethod(filteredEntities, context, additionalOptions);
    }

    internal IEnumerable<InfluxEntity> FilterEntities(IEnumerable<InfluxEntity> entities, List<EntityTypesWithFilter> filters)
    {
        // A null or empty filter list returns the entities unchanged and skips the checks below.
        if (filters == null || filters.Count == 0)
            return entities;

        entities.IsNotNull();
        entities.AllItemsAreNotNull();

        // With filters present, the entity sequence and each of its items must be non-null before
        // filtering by entity-type properties.
        return EntityTypesWithFilter.FilterUsingEntityTypeProperties(entities, filters);
    }
}
