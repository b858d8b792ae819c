/*
 * Provides a single-page wizard step that lists the user's Outlook calendar folders, lets them
 * tick which ones feed a calendar timeline, and then creates or updates that timeline.
 * OnViewLoaded fills the checkbox list from OutlookCalendarImporter and, when the wizard state
 * carries an edited timeline, restores its ticked calendars, title, interval and category setting.
 * Moving on runs TryCompletePage on the UI dispatcher, which repairs the interval text and calls
 * CreateOrUpdateTimeline. That method writes the settings into a new or existing
 * OutlookCalendarTimeline, loads events from today to tomorrow, and only then hands the timeline
 * to the wizard state. Any exception is kept in Error, and a failed page sets
 * ConnectionStatusVisible.
 */
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Extensions;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
  public class AddOutlookCalendarSourceTimelineViewModel
    : WizardModel<TimelineEditorWizardState>
  {
    private readonly ITimelineFactory _timelineFactory;
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GlobalAppSettings _globalAppSettings;
    /// <summary>
    /// Holds the interval as text for binding; CreateOrUpdateTimeline reads it as a count of
    /// seconds.
    /// </summary>
    private string _updateInterval;
    private string _title;
    private List<OutlookCalendarModelItem> _outlookCalendars;
    private bool _connectionStatusVisible;
    private Exception _error;
    private bool _useCategories;

    public AddOutlookCalendarSourceTimelineViewModel(
      ITimelineFactory timelineFactory,
      ITimelineEntityFactory timelineEntityFactory,
      GlobalAppSettings globalAppSettings)
    {
      this._timelineFactory = timelineFactory;
      this._timelineEntityFactory = timelineEntityFactory;
      this._globalAppSettings = globalAppSettings;
      this.Name = Translation.Current["UI_AddCalendars_Title"];
      this.Title = Translation.Current["UI_AddCalendars_Title"];
      this.UpdateInterval = "60";
      this.HelpTopic = Finkit.ManicTime.Common.WebTopics.HelpAddOutlookTimeline;
      this.UseCategories = true;
    }

    public string UpdateInterval
    {
      get => this._updateInterval;
      set
      {
        if (this._updateInterval == value)
          return;
        this._updateInterval = value;
        this.OnPropertyChanged(nameof (UpdateInterval));
      }
    }

    public string Title
    {
      get => this._title;
      set
      {
        if (this._title == value)
          return;
        this._title = value;
        this.OnPropertyChanged(nameof (Title));
      }
    }

    public List<OutlookCalendarModelItem> OutlookCalendars
    {
      get => this._outlookCalendars;
      set
      {
        if (this._outlookCalendars == value)
          return;
        this._outlookCalendars = value;
        this.OnPropertyChanged(nameof (OutlookCalendars));
      }
    }

    public bool ConnectionStatusVisible
    {
      get => this._connectionStatusVisible;
      set
      {
        if (this._connectionStatusVisible == value)
          return;
        this._connectionStatusVisible = value;
        this.OnPropertyChanged(nameof (ConnectionStatusVisible));
      }
    }

    public Exception Error
    {
      get => this._error;
      set
      {
        if (this._error == value)
          return;
        this._error = value;
        this.OnPropertyChanged(nameof (Error));
      }
    }

    /// <summary>
    /// Has no backing field, so its change is raised by hand at the end of OnViewLoaded once the
    /// list is filled.
    /// </summary>
    public bool MultipleCalendars
    {
      get
      {
        return this.OutlookCalendars != null && this.OutlookCalendars.Count > 1;
      }
    }

    public bool UseCategories
    {
      get => this._useCategories;
      set
      {
        if (this._useCategories == value)
          return;
        this._useCategories = value;
        this.OnPropertyChanged(nameof (UseCategories));
      }
    }

    public override void OnViewLoaded(bool isReloaded)
    {
      base.OnViewLoaded(isReloaded);
      this.OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders()
        .Select(f => new OutlookCalendarModelItem() { OutlookCalendarFolder = f }).ToList();
      // With only one folder available, it is ticked by default.
      if (this.OutlookCalendars.Count == 1)
        this.OutlookCalendars[0].IsChecked = true;
      if (this.State.EditedTimeline != null)
      {
        // Matches folders to the edited timeline's calendars by folder Id.
        this.OutlookCalendars.Where(this.IsCalendarInEditedTimeline).Each(o => o.IsChecked = true);
        this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ? Translation.Current["UI_ParseFromOutlookCalendar_LabelTextBlock"] : this.State.EditedTimeline.DisplayName;
        // TotalSeconds is a double, so a fractional interval gives text that int.TryParse later
        // rejects and resets to 30.
        this.UpdateInterval = this.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
        this.UseCategories = ((OutlookCalendarTimeline) this.State.EditedTimeline).UseCategories;
      }
      this.OnPropertyChanged(nameof (MultipleCalendars));
    }

    /// <summary>
    /// The returned task runs on a pool thread, but TryCompletePage sets bound properties, so its
    /// work is marshalled back onto the application dispatcher.
    /// </summary>
    public override Task<bool> CanMoveToNextPage() => Task.Run(() => Application.Current.Dispatcher.Invoke<bool>(() => this.TryCompletePage()));

    private int GetColor(string calendarId)
    {
            // For an existing timeline, keeps the colour already stored for that calendar Id. For
            // a new timeline, the null-conditional yields null and the fixed default colour is
            // used. Duplicate Ids make SingleOrDefault throw, which CreateOrUpdateTimeline
            // catches.
            OutlookCalendar outlookCalendar = ((OutlookCalendarTimeline) this.State.EditedTimeline)?.OutlookCalendars.SingleOrDefault(a => a.OutlookCalendarId == calendarId);
            if (outlookCalendar != null)
              return outlookCalendar.Color;
            return ColorHelper.RgbValuesToColor(29, 109, 185);
    }

    private bool IsCalendarInEditedTimeline(OutlookCalendarModelItem item)
    {
      return ((OutlookCalendarTimeline) this.State.EditedTimeline).OutlookCalendars.Any(c => c.OutlookCalendarId == item.OutlookCalendarFolder.Id);
    }

    private bool TryCompletePage()
    {
      // Empty or non-numeric text such as "abc" becomes 30 seconds. After this step, int.Parse in
      // CreateOrUpdateTimeline cannot fail.
      if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out _))
        this.UpdateInterval = "30";
      if (!this.CreateOrUpdateTimeline())
      {
        this.ConnectionStatusVisible = true;
        return false;
      }
      return true;
    }

    private bool CreateOrUpdateTimeline()
    {
      try
      {
        List<OutlookCalendar> outlookCalendarList = this.OutlookCalendars.Where(o => o.IsChecked).Select(a => new OutlookCalendar
        {
          Name = a.OutlookCalendarFolder.Name,
          OutlookCalendarId = a.OutlookCalendarFolder.Id,
          Color = this.GetColor(a.OutlookCalendarFolder.Id)
        }).ToList();
        // With no calendar ticked, this returns false without setting Error. TryCompletePage still
        // shows the connection status.
        if (outlookCalendarList.Count == 0)
          return false;
        OutlookCalendarTimeline timeline;
        if (this.State.EditedTimeline == null)
        {
          // A new timeline is created only here. The edited one is reused below, so its fields are
          // overwritten in place.
          timeline = (OutlookCalendarTimeline) this._timelineFactory.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, "Outlook");
          timeline.SourceTypeName = OutlookCalendarLoaderPlugin.SourceTypeName;
        }
        else
        {
          timeline = (OutlookCalendarTimeline) this.State.EditedTimeline;
        }
        // An empty title falls back to a translated default name.
        timeline.DisplayName = !string.IsNullOrEmpty(this.Title) ? this.Title : Translation.Current["Timelines_CalendarItems"];
        timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(this.UpdateInterval) ? 30 : int.Parse(this.UpdateInterval));
        timeline.SourceAddress = "";
        timeline.OutlookCalendars = outlookCalendarList;
        timeline.UseCategories = this.UseCategories;
        // Creates groups and activities through factories bound to this timeline, for the span
        // from midnight today to midnight tomorrow, adjusted by the configured day-start shift. If
        // this throws, the timeline is not added or updated in the state. For an edited timeline,
        // its properties have already been changed by the assignments above.
        OutlookCalendarImporter.GetEvents(
          outlookCalendarList,
          this.UseCategories,
          () => this._timelineEntityFactory.Create<Group>(timeline),
          () => this._timelineEntityFactory.Create<Activity>(timeline),
          Clock.Now().Date,
          Clock.Now().AddDays(1).Date,
          this._globalAppSettings.GetSnapshot(null, false).GetDayStartShiftAsTimeSpan());
        // The same null test as at the start chooses between registering a new timeline and
        // updating the edited one.
        if (this.State.EditedTimeline == null)
          this.State.AddTimeline(timeline);
        else
          this.State.UpdateTimeline(timeline);
      }
      catch (Exception ex)
      {
        this.Error = ex;
        return false;
      }
      return true;
    }

    /// <summary>
    /// With no following page, this page ends the wizard, as IsLastPage also reports.
    /// </summary>
    public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

    public override bool IsLastPage => true;
  }
}
