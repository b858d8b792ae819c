/*
 * Backs the final wizard page for adding or editing an Exchange calendar timeline. The constructor
 * fills in defaults. When a timeline is being edited, OnViewLoaded copies its name and interval
 * into the page, loads its stored credentials and starts a connection test at once. TestConnection
 * refreshes the token and then fetches today's calendar items, recording the outcome in
 * IsAuthSuccess and Error. Finishing goes through CanMoveToNextPage, which blocks until a test has
 * succeeded and then writes the shared credentials into a new or the edited timeline on the wizard
 * state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Common;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Common.Symbols;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Client.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// Set once an edited timeline is loaded; TestConnection passes its negation to the silent
        /// refresh, so before that the refresh receives true.
        /// </summary>
        private bool _authorizationWindowShown;
        private DelegateCommand _testConnectionCommand;
        /// <summary>
        /// Interval in seconds, kept as text and only parsed when the wizard finishes.
        /// </summary>
        private string _updateInterval;
        private string _title;
        private bool _connectionStatusVisible;
        private bool _isAuthSuccess;
        private Exception _error;

        public DelegateCommand TestConnectionCommand
        {
            get => _testConnectionCommand;
            set => _testConnectionCommand = value;
        }

        public string UpdateInterval
        {
            get => _updateInterval;
            set
            {
                if (_updateInterval == value)
                {
                    return;
                }

                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value)
                {
                    return;
                }

                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        /// <summary>
        /// Gates finishing: CanMoveToNextPageImpl refuses to proceed while this is false.
        /// </summary>
        public bool IsAuthSuccess
        {
            get => _isAuthSuccess;
            set
            {
                if (_isAuthSuccess == value)
                {
                    return;
                }

                _isAuthSuccess = value;
                OnPropertyChanged(nameof(IsAuthSuccess));
            }
        }

        /// <summary>
        /// Holds the exception from the last failed test; each new test clears it first.
        /// </summary>
        public Exception Error
        {
            get => _error;
            set
            {
                if (_error == value)
                {
                    return;
                }

                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365Authentication authentication,
            Office365CalendarService office365CalenderService,
            IPE ipe,
            GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _authentication = authentication;
            _office365CalenderService = office365CalenderService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;

            Name = Translation.Current[tid_Title];
            Title = Translation.Current[tid_Title];
            UpdateInterval = "60";
            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            IsAuthSuccess = false;
            // CanExecute is fixed to true, so a test can be started at any time, including while
            // another is running.
            TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
        }


        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            if (State.EditedTimeline != null)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current[tid_Title]
                    : State.EditedTimeline.DisplayName;

                // Assumes an edited timeline is always an ExchangeCalendarTimeline; any other type
                // throws InvalidCastException here.
                var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;

                // For example, a 15-minute interval is shown as "900".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

                // Stored credentials replace the global ones only when the timeline has a token;
                // otherwise the current global credentials are tested.
                if (timeline.AccessToken != null)
                {
                    _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
                }

                // Must be set before TestConnection so the refresh below receives false.
                _authorizationWindowShown = true;

                TestConnection();
            }
        }

        /// <summary>
        /// It is async void, so it catches every exception itself; a failure shows the status area,
        /// while success leaves it hidden.
        /// </summary>
        private async void TestConnection()
        {
            Error = null;
            ConnectionStatusVisible = false;

            try
            {
                await _authentication.RefreshTokenSilentlyAsync(!_authorizationWindowShown).ConfigureAwait(false);
                // Runs only if the refresh did not throw; a one-day range of today serves as the
                // probe, and any exception from either call marks the test as failed.
                await _office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date);
                
                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ApplicationLog.WriteError(ex);
                IsAuthSuccess = false;
                ConnectionStatusVisible = true;
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Runs on a worker task, but the body is marshalled back to the UI dispatcher because
            // it sets bound properties and changes the wizard state.
            return Task.Run(CanMoveToNextPageImpl);
        }

        private int GetColor()
        {
            if (State.EditedTimeline != null)
            {
                return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;
            }
            else
            {
                // A fixed default colour, used only for new timelines.
                return ColorHelper.RgbValuesToColor(0xc8, 0x26, 0x26);
            }
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // this is the last page
            return null;
        }

        /// <summary>
        /// Together with GetNextPage returning null, this makes the wizard finish on this page.
        /// </summary>
        public override bool IsLastPage => true;

        private bool CanMoveToNextPageImpl()
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                // Empty, non-numeric or overflowing text such as "abc" or "99999999999" resets to
                // "60", so the int.Parse below cannot fail.
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out var _))
                {
                    UpdateInterval = "60";
                }

                // Without a successful test, the status area is shown and the wizard stays on this
                // page.
                if (!IsAuthSuccess)
                {
                    ConnectionStatusVisible = true;
                    return false;
                }

                // The tested sign-in is saved with the timeline, a new one or the edited one.
                var timeline = (ExchangeCalendarTimeline)(State.EditedTimeline ?? _timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ""));
                // A new timeline gets an empty second argument, and every field below is
                // overwritten whether the timeline is new or edited.
                timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
                timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[tid_Title] : Title;
                timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
                timeline.Color = GetColor();
                timeline.AccessToken = _credentials.AccessToken;
                timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
                // Token cache bytes are widened to an int array, one element per byte; a null
                // cache stays null.
                timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(b => (int)b).ToArray();
                timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

                // A new timeline is added to the wizard state, while an edited one is updated in
                // place.
                if (State.EditedTimeline == null)
                    State.AddTimeline(timeline);
                else
                    State.UpdateTimeline(timeline);

                return true;
            });
        }
    }
}
