/*
 * Defines a timeline that keeps its group color and chosen calendar list in the base class's
 * Properties store under string keys, and a WPF validation rule that rejects empty input.
 */
using Finkit.ManicTime.Client.Main.Properties;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarTimeline : Timeline
	{
		/// <summary>
		/// Getter and setter must use the same key, or stored values are never read back.
		/// </summary>
		public int GroupColor
		{
			get { return GetPropertyValueOrDefault<int>("group_color"); }
			set { Properties["group_color"] = value; }
		}

		public string[] CalendarsToShow
		{
			get { return GetPropertyValueOrDefault<string[]>("selected_calendars"); }
			set { Properties["selected_calendars"] = value; }
		}
		
		public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
		{
		}
	}

	public class RequiredValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			if (value == null)
			{
				value = string.Empty;
			}
			// Null becomes an empty string so it fails instead of throwing; any value whose text
			// is non-empty passes, so the number 0 passes as "0".
			return new ValidationResult(value.ToString().Length > 0, "You have to enter value");
		}
	}
}
