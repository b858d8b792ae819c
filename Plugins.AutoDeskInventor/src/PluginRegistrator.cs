/*
 * Registers a single InventorRetriever as a document retriever when the plugin host constructs
 * this class.
 */
namespace Plugins.AutoDeskInventor
{
    using Finkit.ManicTime.Shared.Plugins;
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new InventorRetriever());
        }
    }
}
