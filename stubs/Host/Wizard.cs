// Stand-in for the host application's wizard pages, their commands, views and logging.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Oblatix.ManicTime.Client.Main.Views;
using Oblatix.ManicTime.Common.Contracts;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Client.Views
{
    /// <summary>
    /// A page of a wizard; the host sets State before it shows the page's view, and the view calls
    /// OnViewLoaded once it is shown.
    /// </summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler _propertyChanged;

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        /// <summary>
        /// Raised when the page closes the wizard, with the button that closed it.
        /// </summary>
        public event Action<MessageButtons> Closed;

        public TState State { get; set; }
        public string DisplayName { get; set; }
        public string HelpTopic { get; set; }
        public bool IsBusy { get; set; }
        public bool IsInProgress { get; set; }
        public ILogger Logger { get; } = new Logger();

        public abstract bool IsLastPage { get; }

        public abstract WizardModel<TState> GetNextPage();

        public abstract Task<bool> CanMoveToNextPage();

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        protected virtual void OnCancel()
        {
        }

        protected void PropertyChanged([CallerMemberName] string propertyName = null)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the wizard to ask the page again whether it can move on.
        /// </summary>
        protected void OnUpdateNavigation()
        {
            PropertyChanged(nameof(IsLastPage));
        }

        protected void Close(MessageButtons result)
        {
            Closed?.Invoke(result);
        }
    }

    /// <summary>
    /// What the timeline editor's wizard works on: the timeline being edited, if any, and the
    /// timelines its pages add or update.
    /// </summary>
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new List<Timeline>();
        public List<Timeline> UpdatedTimelines { get; } = new List<Timeline>();
    }
}

namespace Oblatix.ManicTime.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }

    public enum MessageButtons
    {
        Cancel
    }
}

namespace Oblatix.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private bool _canExecute = true;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public void Execute(object parameter)
        {
            if (_canExecute)
                _execute();
        }

        public void RaiseCanExecuteChanged(bool canExecute)
        {
            _canExecute = canExecute;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Oblatix.ManicTime.Common.Contracts
{
    public interface ILogger
    {
        void Error(Exception exception, string message);
    }
}

namespace Oblatix.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public class Logger : ILogger
    {
        public void Error(Exception exception, string message)
        {
            if (message != null)
                Console.Error.WriteLine(message);
            ApplicationLog.WriteError(exception);
        }
    }
}
