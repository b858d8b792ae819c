namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        private const string tid_Title = "UI_AddExchangeCalendar_Title";
    }
}
