/*
 * Registers a calendar-backed timeline with the host when the plugin is constructed. The
 * constructor creates one calendar service over the plugin's content directory and registers a
 * timeline type that allows multiple instances, along with a factory for its timelines. It puts
 * the service and importer in the service registry, then registers the source type with its day
 * view loader, activity fetcher and add-timeline view model factory.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarLoaderPlugin
{
    /// <summary>
    /// Both constants hold the same string, so every registration below uses the same key whichever
    /// name it passes.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";

    public GoogleCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
    {
        GoogleCalendarService service = new GoogleCalendarService(pluginContext.ContentDir);
        // The display name is given as a lambda, so the translation is looked up each time it is
        // asked for rather than fixed at registration.
        var timelineType = new TimelineType(pluginContext.Spec, SourceTypeName, () => translator.GetTranslation("ManicTime/GoogleCalendarTimelineName"))
            .WithAllowMultipleInstances();
        timelineTypeRegistry.RegisterTimeline(timelineType);
        serviceRegistry.RegisterInstance(service);
        // Each call creates a new timeline bound to the single timeline type registered above,
        // named by that type's default display name.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, SourceTypeName, TimelineTypeName, t => t.TimelineType.GetDefaultDisplayName()));
        serviceRegistry.RegisterInstance<GoogleCalendarImporter>();
        GoogleCalendarDayViewLoader googleCalendarDayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();
        
        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(SourceTypeName, () => new SingleGroupActivity());
        
        sourceTypeRegistry.RegisterSourceType(
            new SourceType(SourceTypeName, () => translator.GetTranslation("ManicTime/GoogleCalendarShortTimelineName"), true)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                .WithIcon32Path("ManicTime.Plugin.GoogleCalendar/Content/add_google_calendar_timeline_icon_32.png")
                .WithGetDescription(() => translator.GetTranslation("ManicTime/GoogleCalendarTimelineDescription")));
        // The loader was built once the service and importer it needs were registered.
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, googleCalendarDayViewLoader);
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());
        // A method group is passed, so the view model is resolved from the locator on each factory
        // call rather than now.
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);
    }
    
    private const string PluginNameKey = "ManicTime.Plugin.GoogleCalendar.Name";
}
