using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Visio.Retrievers;

namespace Plugins.Visio
{
    [Plugin]
    public class PluginRegistrator
    {
        /// <summary>
        /// Runs when the plug-in loads, registering one shared retriever instance with the host.
        /// </summary>
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new VisioRetriever());
        }
    }
}
