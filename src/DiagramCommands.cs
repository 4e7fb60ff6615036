/*
 * Adapts CircuitDiagram actions to WPF ICommand so controls can bind to them. Each class keeps the
 * diagram passed to its constructor and, on Execute, forwards to one method of the diagram or of
 * its TuningManager. CanExecute returns true for any parameter, so bound controls stay enabled.
 */
using System;
using System.Windows.Input;

namespace Peltania.Electronics
{
    public class RemoveComponentCommand : ICommand
    {
        private CircuitDiagram manager;

        public RemoveComponentCommand(CircuitDiagram manager)
        {
            this.manager = manager;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // RemoveComponent takes no argument, so the command parameter is ignored here; the
            // diagram decides what is removed.
            this.manager.RemoveComponent();
        }
    }

    public class ResetToDefaultValueCommand : ICommand
    {
        private CircuitDiagram manager;

        public ResetToDefaultValueCommand(CircuitDiagram manager)
        {
            this.manager = manager;
            CanExecute(null);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // ResetToDefault receives the diagram itself as an argument, whereas SetToDefault
            // below takes none.
            this.manager.TuningManager.ResetToDefault(this.manager);
        }
    }

    public class SetAsDefaultValueCommand : ICommand
    {
        private CircuitDiagram manager;

        public SetAsDefaultValueCommand(CircuitDiagram manager)
        {
            this.manager = manager;
            CanExecute(null);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            manager.TuningManager.SetToDefault();
        }
    }

    public class DismissAllMessagesCommand : ICommand
    {
        private CircuitDiagram manager;

        public DismissAllMessagesCommand(CircuitDiagram diagram)
        {
            this.manager = diagram;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            manager.DismissAllMessages();
        }
    }

    public class AddVariableCommand : ICommand
    {
        private CircuitDiagram manager;

        public AddVariableCommand(CircuitDiagram manager)
        {
            this.manager = manager;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            manager.AddVariable();
        }
    }

    public class RemoveVariableCommand : ICommand
    {
        CircuitDiagram manager;

        public RemoveVariableCommand(CircuitDiagram manager)
        {
            this.manager = manager;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // The parameter must be a boxed int. Unboxing a null throws NullReferenceException,
            // and any other boxed type, including long or string, throws InvalidCastException.
            manager.RemoveVariable((int)parameter);
        }
    }
}
