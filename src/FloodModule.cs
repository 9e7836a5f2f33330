/*
 * Registers the flood module with the runtime after the core Influx module. Initialization maps
 * ExtendedTableCell to its client cell type through a converter and registers the assembly's
 * object entities. Setup publishes the client module name. Starting registers the flood indicator
 * factory and a tag provider for Weir entities.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Module;
using FendaVia.Influx.Tags;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;
using Influx.Flood.Client;
using FendaVia.Influx.Entities;

namespace Influx.Flood;

[ExcludeFromCodeCoverage]
[ModuleDependency(typeof(InfluxCoreModule))]
public class FloodModule : InfluxModule
{
    protected override void OnInitialize(RuntimeInitializationContext context)
    {
        base.OnInitialize(context);

        // Without this mapping the client conversion would not know how to turn the extended
        // cells, with their status, into client cells.
        context.Services.RegisterTableCellValueConverter<ExtendedTableCell, ExtendedClientTableCell, ExtendedClientTableCellConverter>();

        context.Features.Configurator(options =>
        {
            options.RegisterObjectEntitiesFromAssembly(typeof(FloodModule).Assembly);
        });
    }

    public override void Setup(ExecutionApplicationModuleSetup setup)
    {
        base.Setup(setup);

        // The name is registered for the client side as "FloodModule".
        ModuleRegistrationMediator.RegisterClientModuleName("FloodModule");
    }
        
    public override void Starting(IExecutionApplicationModuleStartingContext context)
    {
        base.Starting(context);
        // The flood indicators become available once the module starts, when the indicator manager
        // service can be resolved.
        context.GetService<IIndicatorManager>().RegisterFactory(new FloodIndicators());


        context.GetService<IEntityExtraInformationsService>()
            .RegisterTag<Weir>(WeirTagHelper.GetTags);
    }
}
