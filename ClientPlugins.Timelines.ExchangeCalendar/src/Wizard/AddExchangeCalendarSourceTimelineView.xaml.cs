/*
 * Code-behind for the wizard page's view, which only builds the controls declared in its XAML
 * markup when constructed.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {

        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
