/*
 * Wizard list row pairing an Outlook calendar folder with a checked state, raising PropertyChanged
 * only when a value actually changes.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }


        private OutlookCalendarFolder _calendarFolder;

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return _calendarFolder; }
            set
            {
                // Uses the == of OutlookCalendarFolder, so assigning the same instance raises no
                // event.
                if (_calendarFolder == value)
                    return;

                _calendarFolder = value;
                OnPropertyChanged(nameof(OutlookCalendarFolder));
            }
        }

        /// <summary>
        /// Starts as an empty delegate so OnPropertyChanged can invoke it without a null check when
        /// no handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
