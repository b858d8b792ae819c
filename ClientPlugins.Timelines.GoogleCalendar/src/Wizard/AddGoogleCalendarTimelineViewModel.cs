/*
 * Creates or edits a Google Calendar timeline in a single wizard step. For a new timeline the user
 * runs the authorize command, which gets an OAuth credential under a GUID made by each instance
 * and then loads that account's calendar list. For an existing timeline the list is loaded when
 * the view loads, using the timeline's stored key, and its saved calendars are pre-ticked. Moving
 * on builds or updates the timeline from the title and ticked calendars on the UI dispatcher, then
 * passes it to the wizard state.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Messages.ErrorLog;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly GoogleCalendarService _googleCalendarService;
        public DelegateCommand AuthorizeCommand { get; private set; }
        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                    return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private bool _connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value)
                    return;
                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful is computed, so its bound value is refreshed here whenever
                // the status area is shown or hidden.
                OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        private Exception _error;
        public Exception Error
        {
            get => _error;
            set
            {
                if (ReferenceEquals(_error, value))
                    return;
                _error = value;
                OnPropertyChanged(nameof(Error));

                // Setting a non-null Error both records it and shows an error dialog right away.
                if (Error != null)
                    ViewHelper.ShowError(WindowHost, Error);
            }
        }

        private GoogleCalendarListItem[] _calendarList;

        public GoogleCalendarListItem[] CalendarList
        {
            get => _calendarList;
            set
            {
                if (_calendarList == value)
                    return;
                _calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        private bool _calendarListVisible;
        public bool CalendarListVisible
        {
            get => _calendarListVisible;
            set
            {
                if (_calendarListVisible == value)
                    return;
                _calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        /// <summary>
        /// An edited timeline counts as connected without a new credential, and any recorded error
        /// overrides either case.
        /// </summary>
        public bool ConnectionSuccessful => (State.EditedTimeline != null || _userCredential != null) && Error == null;
        private Google.Apis.Auth.OAuth2.UserCredential _userCredential;

        /// <summary>
        /// This key names the credential at sign-in and the calendar list lookup, and it becomes a
        /// new timeline's TimelineKey, which is how later edits find the same account.
        /// </summary>
        private readonly string _user = Guid.NewGuid().ToString();
        private CancellationTokenSource _cancellationSource;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            _timelineFactory = timelineFactory;
            _googleCalendarService = googleCalendarService;

            Name = Translation.Current[Translations.TimelineEditor.Category.GoogleCalendar];
            Title = Translation.Current[Translations.TimelineEditor.Category.GoogleCalendar];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;

            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        /// <summary>
        /// Load failures are caught and routed into Error, because exceptions from an async void
        /// method would otherwise not reach the caller. Sign-in is enabled only for new timelines,
        /// since existing ones reuse their stored key.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            var isNewTimeline = State.EditedTimeline == null;
            if (!isNewTimeline)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current[Translations.Wizard.Step.Name]
                    : State.EditedTimeline.DisplayName;
                try
                {
                    await OnReadCalendarList();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }

            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        private async void OnAuthorize()
        {
            // A new sign-in starts without the error of an earlier one.
            Error = null;
            IsRefreshing = true;
            try
            {
                // The source is kept in a field so OnCancel can stop a pending sign-in. The
                // finally block clears it, so cancelling after sign-in only does nothing.
                _cancellationSource = new CancellationTokenSource();
                ShowCancelButton = true;
                await OnAuthorizeAsync(_cancellationSource.Token);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // A failed sign-in drops any earlier credential, so ConnectionSuccessful and the
                // next-page check both see no connection.
                _userCredential = null;
                Error = ex;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                _cancellationSource = null;
            }

            // This runs even after a cancelled or failed sign-in, and any exception it throws
            // becomes the Error.
            try
            {
                await OnReadCalendarList();
            }
            catch (Exception ex)
            {
                Error = ex;
            }

            OnPropertyChanged(nameof(ConnectionSuccessful));
            ConnectionStatusVisible = true;
        }

        private async Task<bool> OnAuthorizeAsync(CancellationToken passBackCancellationToken)
        {
            // The stored credential, not the returned flag, is what the rest of the model reads.
            _userCredential = await _googleCalendarService.GetCredentialsAsync(_user, passBackCancellationToken);
            return _userCredential != null;
        }

        private bool CanMoveToNextPageOnDispatcher()
        {
            // Invoke blocks this worker thread until the check finishes on the UI thread, where
            // the bound properties it sets and any error dialog must run.
            return Application.Current.Dispatcher.Invoke(() => CanMoveToNextPageImpl());
        }

        private async Task OnReadCalendarList()
        {
            // A null edited timeline means a new one is being created, so the list comes from the
            // freshly signed-in key.
            var timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            if (timeline == null)
            {
                CalendarList = await _googleCalendarService.GetCalendarList(_user);
            }
            else
            {
                CalendarList = await _googleCalendarService.GetCalendarList(timeline.TimelineKey);

                if (timeline.CalendarsToShow != null)
                {
                    // Saved calendar ids that are no longer in the fetched list are simply not
                    // matched.
                    CalendarList.Each(a =>
                    {
                        if (timeline.CalendarsToShow.Contains(a.Id))
                            a.IsChecked = true;
                    });
                }
            }
            CalendarListVisible = true;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // The check is started on a pool thread and then marshalled back to the dispatcher, so
            // the result is awaited without holding the UI thread.
            return await Task.Factory.StartNew(CanMoveToNextPageOnDispatcher);
        }

        private bool CanMoveToNextPageImpl()
        {
            // The status area is hidden first and shown again only when validation fails below.
            ConnectionStatusVisible = false;
            GoogleCalendarTimeline timeline;
            if (State.EditedTimeline == null)
            {
                // A new timeline cannot be saved before sign-in, and it is refused without an
                // error message.
                if (_userCredential == null)
                    return false;

                timeline = (GoogleCalendarTimeline)_timelineFactory.Create(GoogleCalendarLoaderPlugin.TimelineTypeName, string.Empty);
                timeline.SourceTypeName = GoogleCalendarLoaderPlugin.SourceTypeName;
                timeline.TimelineKey = _user;
                timeline.SourceAddress = "";
            }
            else
            {
                timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            }
            // An empty title falls back to the generic step name.
            timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[Translations.Wizard.Step.Name] : Title;
            timeline.UpdateInterval = TimeSpan.FromMinutes(1);
            // A calendar list that was never loaded holds no ticked calendar.
            var checkedCalendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(a => a.IsChecked).ToArray();
            // For example, with three calendars listed and none ticked, an error dialog appears,
            // the status area returns, and the move is refused.
            if (!checkedCalendars.Any())
            {
                Error = new ArgumentException(Translation.Current[Translations.TimelineEditor.CalendarNotSelected]);
                ConnectionStatusVisible = true;
                return false;
            }

            timeline.CalendarsToShow = checkedCalendars.Select(a => a.Id).ToArray();

            // The same object is added when new or updated in place when edited.
            if (State.EditedTimeline == null) State.AddTimeline(timeline);
            else State.UpdateTimeline(timeline);

            return true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

        /// <summary>
        /// This is the wizard's only page, so moving on finishes it.
        /// </summary>
        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Cancelling during sign-in stops the credential request and closes the wizard. At
            // other times nothing happens here.
            if (_cancellationSource != null)
            {
                _cancellationSource.Cancel();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }
    }
}
