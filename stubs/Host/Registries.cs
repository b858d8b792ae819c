// Stand-in for the host's registries: timeline types and factories, source types, day view
// loaders, activity fetchers and wizard pages, kept by the type name the plug-ins pass.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public class SourceType
    {
        public SourceType(string typeName, Func<string> getDisplayName, bool isDefault)
        {
            TypeName = typeName;
            GetDisplayName = getDisplayName;
        }

        public SourceType(string typeName, Func<string> getDisplayName, int order) : this(typeName, getDisplayName, false)
        {
        }

        public string TypeName { get; }

        public Func<string> GetDisplayName { get; }

        public string HelpTopic { get; private set; }

        public string Icon32Path { get; private set; }

        public Func<string> GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);

        void RegisterTimelineFactory(string typeName, Func<Timeline> factory);

        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory) where T : TimelineEntity;
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);

        void RegisterAddTimelineViewModelFactory(string typeName, Func<object> factory);

        void RegisterDayViewLoader(string typeName, IDayViewLoader loader);

        void RegisterActivityFetcher(string typeName, IActivityFetcher fetcher);
    }

    /// <summary>All the registries in one, and the factories that work from them.</summary>
    public class Registries : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        public event Action<string> Registered = delegate { };

        public Dictionary<string, TimelineType> TimelineTypes { get; } = new Dictionary<string, TimelineType>();
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new Dictionary<string, Func<Timeline>>();
        public Dictionary<string, Func<TimelineEntity>> EntityFactories { get; } = new Dictionary<string, Func<TimelineEntity>>();
        public Dictionary<string, SourceType> SourceTypes { get; } = new Dictionary<string, SourceType>();
        public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new Dictionary<string, Func<object>>();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new Dictionary<string, IDayViewLoader>();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new Dictionary<string, IActivityFetcher>();

        private void Add<T>(Dictionary<string, T> registry, string kind, string typeName, T value)
        {
            registry[typeName] = value;
            Registered($"{kind} {typeName}");
        }

        public void RegisterTimeline(TimelineType timelineType) => Add(TimelineTypes, "timeline type", timelineType.TypeName, timelineType);

        public void RegisterTimelineFactory(string typeName, Func<Timeline> factory) => Add(TimelineFactories, "timeline factory", typeName, factory);

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory) where T : TimelineEntity =>
            Add(EntityFactories, "entity factory", typeName, () => factory());

        public void RegisterSourceType(SourceType sourceType) => Add(SourceTypes, "source type", sourceType.TypeName, sourceType);

        public void RegisterAddTimelineViewModelFactory(string typeName, Func<object> factory) => Add(AddTimelineViewModelFactories, "add-timeline wizard", typeName, factory);

        public void RegisterDayViewLoader(string typeName, IDayViewLoader loader) => Add(DayViewLoaders, "day view loader", typeName, loader);

        public void RegisterActivityFetcher(string typeName, IActivityFetcher fetcher) => Add(ActivityFetchers, "activity fetcher", typeName, fetcher);

        public Timeline Create(string typeName, string sourceAddress)
        {
            var timeline = Find(TimelineFactories, "timeline factory", typeName)();
            timeline.SourceAddress = sourceAddress;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : TimelineEntity =>
            (T)Find(EntityFactories, "entity factory", timeline.TimelineType.TypeName)();

        private static T Find<T>(Dictionary<string, T> registry, string kind, string typeName) =>
            registry.TryGetValue(typeName, out var value) ? value : throw new KeyNotFoundException($"No {kind} is registered under \"{typeName}\".");
    }
}
