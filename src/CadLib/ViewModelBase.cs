using System;
using System.Windows.Input;
using System.ComponentModel;



namespace IxbeZo.CadLib
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public class DelegateCommand : ICommand
        {
            public Action<object> ExecuteHandler { get; set; }
            public Func<object, bool> CanExecuteHandler { get; set; }

            /// <summary>
            /// command is required. A null canExecute means the command can always run.
            /// </summary>
            public DelegateCommand(
                Action<object> command,
                Func<object, bool> canExecute)
            {
                if (command == null) { throw new ArgumentNullException(); }

                this.ExecuteHandler = command;
                this.CanExecuteHandler = canExecute;
            }

            public bool CanExecute(object parameter)
            {
                return (this.CanExecuteHandler == null) || this.CanExecuteHandler(parameter);
            }

            public event EventHandler CanExecuteChanged;

            /// <summary>
            /// CanExecuteChanged fires only through this call, so bound controls refresh their
            /// enabled state only when it is invoked.
            /// </summary>
            public void RaiseCanExecuteChanged()
            {
                if (this.CanExecuteChanged != null) { this.CanExecuteChanged(this, null); }
            }

            public void Execute(object parameter)
            {
                // ExecuteHandler is publicly settable, so it may be null here, and Execute then
                // does nothing.
                if (this.ExecuteHandler != null) { this.ExecuteHandler(parameter); }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected ICommand CreateCommand(Action<object> command, Func<object, bool> canExecute)
        {
            return new DelegateCommand(command, canExecute);
        }
    }
}
