// Stand-in for the host's wizard base and views. ViewControl is WPF's UserControl (real WPF,
// which compiles here but does not run).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public bool CanExecute { get; set; } = true;

        public void Execute()
        {
            if (CanExecute)
                _execute();
        }
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string sourceAddress);
    }

    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }

        public List<Timeline> AddedTimelines { get; } = new List<Timeline>();

        public List<Timeline> UpdatedTimelines { get; } = new List<Timeline>();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public string Name { get; set; }

        public string HelpTopic { get; set; }

        public TState State { get; set; }

        public virtual bool IsLastPage => false;

        public bool IsRefreshing { get; set; }

        public bool ShowCancelButton { get; set; }

        /// <summary>The window that shows this page, which dialogs belong to.</summary>
        public object WindowHost { get; set; }

        /// <summary>The result the page closed its window with, if it did.</summary>
        public MessageButtons? CloseResult { get; private set; }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseResult = result;
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }

    public static class ViewHelper
    {
        /// <summary>Stands in for the error dialog: the error goes to the application log.</summary>
        public static void ShowError(object windowHost, Exception error) => Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteError(error);
    }
}
