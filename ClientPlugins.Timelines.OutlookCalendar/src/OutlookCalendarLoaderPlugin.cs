/*
 * Registers the Outlook calendar timeline and source type with the host's registries when the
 * plugin is constructed. The constructor builds one TimelineType and registers it, together with
 * factories for timeline instances and their entities. It then registers the source type with its
 * help topic, icon and description, the add-timeline view model factory, the day-view loader and
 * the activity fetcher, all under the same type name string. Display names and descriptions are
 * looked up through the translator each time those delegates run.
 */
using Finkit.ManicTime.Client.Main.Extensions;
using Finkit.ManicTime.Client.Main.Views.DayView.Timeline;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Client.ActivityTimelines;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator _translator;

        private const string NameId = "ManicTime.Plugin.OutlookCalendar.Name";

        public const string SourceTypeName = "ManicTime/OutlookCalendar";

        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder,
            PluginContext pluginContext)
        {
            _translator = translator;

            // The name is passed as a delegate, so the translation is read when it is asked for,
            // not at construction.
            TimelineType timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => _translator.GetTranslation(NameId)).WithAllowMultipleInstances();
            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () =>
            {
                // Each call makes a new timeline that shares the single timelineType captured
                // above.
                return new OutlookCalendarTimeline(timelineType, "OutlookCalendars", "OutlookCalendar", t => t.TimelineType.GetDefaultDisplayName());
            });

            // The loader is built here and registered at the end as this type's day-view loader.
            OutlookCalendarDayViewLoader viewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

            // The source type is keyed by TimelineTypeName, which holds the same string as
            // SourceTypeName.
            sourceTypeRegistry.RegisterSourceType(new SourceType(TimelineTypeName, () => _translator.GetTranslation(NameId), false)
                .WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                .WithIcon32Path("Resources/outlook.png")
                .WithGetDescription(() => _translator.GetTranslation("ManicTime.Plugin.OutlookCalendar.Description")));
            // A method group is passed, so the service locator is asked for the view model each
            // time the factory runs.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);
            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, viewLoader);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());
        }
    }
}
