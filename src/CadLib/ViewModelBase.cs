/*
 * Base class for view models. It raises PropertyChanged with the calling member's name and exposes
 * two callback fields for a host to assign. It also wraps a pair of delegates as an ICommand
 * through the nested DelegateCommand.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;



namespace IxbeZo.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public class DelegateCommand : ICommand
        {
            public Action<object> ExecuteHandler { get; set; }
            public Func<object, bool> CanExecuteHandler { get; set; }

            public DelegateCommand(
                Action<object> command,
                Func<object, bool> canExecute)
            {
                // Only the execute delegate is required; a null canExecute leaves the command
                // always enabled.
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
            /// The owner must call this whenever the canExecute result may change, because nothing
            /// else in this class raises the event.
            /// </summary>
            public void RaiseCanExecuteChanged()
            {
                if (this.CanExecuteChanged != null) { this.CanExecuteChanged(this, null); }
            }

            public void Execute(object parameter)
            {
                // ExecuteHandler has a public setter, so it can be cleared after construction;
                // this check covers that case.
                if (this.ExecuteHandler != null) { this.ExecuteHandler(parameter); }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 入力パネルの値が変わったとき、選択中の要素へ反映させる通知先.
        /// </summary>
        public Action<ViewModelBase> dataChanged;

        /// <summary>
        /// 入力が一つ終わったときの通知先.
        /// </summary>
        public Action<object> inputCompleted;

        /// <summary>
        /// When called with no argument, CallerMemberName supplies the calling property's name, so
        /// a setter can simply call RaisePropertyChanged().
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected ICommand CreateCommand(Action<object> command, Func<object, bool> canExecute)
        {
            return new DelegateCommand(command, canExecute);
        }
    }
}
