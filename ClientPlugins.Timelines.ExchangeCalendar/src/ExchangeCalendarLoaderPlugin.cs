/*
 * All registration happens in this constructor, which the plugin host calls with its registries
 * and builders. Every registration uses the same type name, "ManicTime/ExchangeCalendar", which
 * links the timeline type, the timeline and activity factories, the activity fetcher, the source
 * type, the add-timeline wizard and the day-view loader.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Registers the calendar timeline type, its factories, the Office 365 services, the activity
    /// fetcher, source type, setup wizard and day-view loader under one type name.
    /// </summary>
    [PluginAttribute]
    public class ExchangeCalendarLoaderPlugin
    {
        private readonly ITranslator translator;
        private const string NameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";
        public ExchangeCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
             ITimelineTypeRegistry timelineTypeRegistry,
             ISourceTypeRegistry sourceTypeRegistry,
             IObjectBuilder objectBuilder,
             PluginContext pluginContext,
             IServiceRegistry serviceRegistry)
        {
            // Kept in a field because the description lambda passed with the source type reads it
            // through this, after the constructor has returned.
            this.translator = translator;

            // Multiple instances are allowed, so several calendars can be added as separate
            // timelines.
            TimelineType timelineType = new TimelineType(pluginContext.Spec, "ManicTime/ExchangeCalendar", (() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Name"))).WithAllowMultipleInstances(true);
            // The type is registered before the factory below, which captures it for every
            // timeline it creates.
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Each call creates a fresh timeline; its display-name delegate falls back to the
            // type's default display name.
            timelineTypeRegistry.RegisterTimelineFactory("ManicTime/ExchangeCalendar", () => new ExchangeCalendarTimeline(timelineType, "ManicTime/ExchangeCalendar", "ManicTime/ExchangeCalendar", t => t.TimelineType.GetDefaultDisplayName()));
            // Entities are single-group activities, which matches the importer putting every
            // activity under one group.
            timelineTypeRegistry.RegisterTimelineEntityFactory("ManicTime/ExchangeCalendar", () => new SingleGroupActivity());

            // Office 365 services are registered before the fetcher and loader are built, which
            // lets the object builder supply them.
            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365Authentication>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();

            // The fetcher is built once here and shared by every timeline of this type.
            sourceTypeRegistry.RegisterActivityFetcher("ManicTime/ExchangeCalendar", objectBuilder.Build<ExchangeCalendarActivityFetcher>());
            // Name and description are lambdas, so translations are looked up whenever they are
            // shown, not at registration.
            sourceTypeRegistry.RegisterSourceType(new SourceType("ManicTime/ExchangeCalendar", (() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Name")), 4).WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("ClientPlugins/ExchangeIcon-32.png").WithGetDescription((() => this.translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description"))));
            // A method group is passed, so a new wizard view model is resolved from the locator
            // each time a timeline is added.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory("ManicTime/ExchangeCalendar", serviceLocator.GetInstance<ClientPlugins.Timelines.ExchangeCalendar.Wizard.AddExchangeCalendarSourceTimelineViewModel>);

            sourceTypeRegistry.RegisterDayViewLoader("ManicTime/ExchangeCalendar", objectBuilder.Build<ExchangeCalendarDayViewLoader>());
        }
    }
}
