/*
 * Supplies the code-behind for a WPF view control whose content and named elements are declared in
 * its paired XAML markup; the constructor only loads that markup.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Main.Add_Timeline;
using Finkit.ManicTime.Client.Main.ContextualHelp;
using Finkit.ManicTime.Client.Main.Properties;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public partial class AddGoogleCalendarTimelineView : ViewControl
	{
		/// <summary>
		/// InitializeComponent must run before AuthorizeBtn or other named XAML elements are
		/// touched.
		/// </summary>
		public AddGoogleCalendarTimelineView()
		{
			// The XAML build generates this method, which parses the markup into the control and
			// assigns the named-element fields; without the call the view stays empty and those
			// fields stay null.
			this.InitializeComponent();
		}
	}
}
