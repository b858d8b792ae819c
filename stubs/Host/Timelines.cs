// Stand-in for the host's timeline model: timeline types, timelines with their property bag,
// and the entities (groups, activities, folders) that loaders hand back.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Finkit.ManicTime.Plugins.Groups;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> _getDefaultDisplayName;

        public TimelineType(string spec, string typeName, Func<string> getDefaultDisplayName)
        {
            Spec = spec;
            TypeName = typeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public string Spec { get; }

        public string TypeName { get; }

        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allow = true)
        {
            AllowMultipleInstances = allow;
            return this;
        }

        public string GetDefaultDisplayName() => _getDefaultDisplayName();
    }

    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;
        private string _displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }

        public string TypeName { get; }

        public string GenericTypeName { get; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public string DisplayName
        {
            get => _displayName ?? _getDefaultDisplayName(this);
            set => _displayName = value;
        }

        public TimeSpan UpdateInterval { get; set; }

        public string SourceTypeName { get; set; }

        public string SourceAddress { get; set; }

        public string TimelineKey { get; set; }

        public object Timestamp { get; set; }

        /// <summary>
        /// The stored value as <typeparamref name="T"/>; a value of another shape (such as one
        /// read from JSON) is converted, and a missing one gives default.
        /// </summary>
        public T GetPropertyValueOrDefault<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null)
                return default;
            if (value is T typed)
                return typed;
            var json = value is JsonElement element ? element.GetRawText() : JsonSerializer.Serialize(value);
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
    }
}

namespace Finkit.ManicTime.Plugins
{
    using Finkit.ManicTime.Plugins.Timelines;

    public class TimelineEntity
    {
        public string SourceId { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : TimelineEntity;
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group : Finkit.ManicTime.Plugins.TimelineEntity
    {
        public int Color { get; set; }

        public string DisplayKey { get; set; }

        public string ResolvedName { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    /// <summary>An activity; it derives from Group so that one entity can serve as both.</summary>
    public class Activity : Group
    {
        public Group Group { get; set; }

        public bool IsActive { get; set; } = true;

        public string AdditionalData { get; set; }

        public string ResolvedDescription { get; set; }
    }

    /// <summary>An entity that is both its activity and its group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder : Finkit.ManicTime.Plugins.TimelineEntity
    {
    }
}
