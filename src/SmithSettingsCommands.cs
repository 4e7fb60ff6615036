/*
 * Exposes HFDiagram list edits as WPF ICommand objects. Each class holds the HFDiagram given to
 * its constructor, calls one matching Add or Remove method on Execute, and returns true from
 * CanExecute. The command parameter carries any data. Add commands ignore it, except
 * AddNoiseParameter, which needs an int. The other Remove commands unbox an int, and
 * RemoveNoiseParameter expects an object array holding a double and then an int.
 */
using Peltania.Electronics;
using System;
using System.Windows;
using System.Windows.Input;
namespace Peltania.Electronics
{
	public class AddSmithFrequencyCommand : ICommand
	{
	    /// <summary>
	    /// A field declared without an access modifier is private; it is set once by the
	    /// constructor.
	    /// </summary>
	    HFDiagram manager;

	    public AddSmithFrequencyCommand(HFDiagram manager)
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
	        // AddSmithFrequency takes no argument, so whatever parameter the binding supplies is
	        // ignored.
	        manager.AddSmithFrequency();
	    }
	}

	public class RemoveSmithFrequencyCommand : ICommand
	{
	    HFDiagram manager;

	    public RemoveSmithFrequencyCommand(HFDiagram manager)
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
	        // Unboxing needs the exact type, so the parameter must be a boxed int. A string, such
	        // as a literal CommandParameter written in XAML, or a boxed long throws
	        // InvalidCastException, and null throws NullReferenceException.
	        manager.RemoveSmithFrequency((int)parameter);
	    }
	}

	public class AddSourceGainCommand : ICommand
	{
	    HFDiagram manager;

	    public AddSourceGainCommand(HFDiagram manager)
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
	        // Like the other gain Add commands, this ignores the parameter and calls the
	        // parameterless method.
	        manager.AddSourceGain();
	    }
	}

	public class RemoveSourceGainCommand : ICommand
	{
	    HFDiagram manager;

	    public RemoveSourceGainCommand(HFDiagram manager)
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
	        // The same int unboxing rule applies here and in the other gain Remove commands below.
	        manager.RemoveSourceGain((int)parameter);
	    }
	}

	public class AddLoadGainCommand : ICommand
	{
	    HFDiagram manager;

	    public AddLoadGainCommand(HFDiagram manager)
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
	        manager.AddLoadGain();
	    }
	}

	public class RemoveLoadGainCommand : ICommand
	{
	    HFDiagram manager;

	    public RemoveLoadGainCommand(HFDiagram manager)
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
	        // Passes the unboxed int straight through; what it selects is decided by
	        // RemoveLoadGain.
	        manager.RemoveLoadGain((int)parameter);
	    }
	}

	public class AddAvailableGainCommand : ICommand
	{
	    HFDiagram manager;

	    public AddAvailableGainCommand(HFDiagram manager)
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
	        manager.AddAvailableGain();
	    }
	}

	public class RemoveAvailableGainCommand : ICommand
	{
	    HFDiagram manager;

	    public RemoveAvailableGainCommand(HFDiagram manager)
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
	        manager.RemoveAvailableGain((int)parameter);
	    }
	}

	public class AddOperatingPowerGainCommand : ICommand
	{
	    HFDiagram manager;

	    public AddOperatingPowerGainCommand(HFDiagram manager)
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
	        manager.AddOperatingPowerGain();
	    }
	}

	public class RemoveOperatingPowerGainCommand : ICommand
	{
	    HFDiagram manager;

	    public RemoveOperatingPowerGainCommand(HFDiagram manager)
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
	        // The last of the int-parameter Remove commands; RemoveNoiseParameter below uses a
	        // two-value array instead.
	        manager.RemoveOperatingPowerGain((int)parameter);
	    }
	}

	public class AddNoiseParameterCommand : ICommand
	{
	    HFDiagram manager;

	    public AddNoiseParameterCommand(HFDiagram manager)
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
	        // Unlike the other Add commands, this one needs an int parameter, so a binding with no
	        // parameter throws here.
	        manager.AddNoiseParameter((int)parameter);
	    }
	}

	public class RemoveNoiseParameterCommand : ICommand
	{
	    HFDiagram manager;

	    public RemoveNoiseParameterCommand(HFDiagram manager)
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
	        // The parameter must be an object array with at least two elements, such as new
	        // object[] { 2.0, 1 }. A boxed int in slot 0 throws InvalidCastException, because
	        // unboxing to double needs an exact double, and an array shorter than two throws
	        // IndexOutOfRangeException.
	        object[] objs = (object[])parameter;
	        // The double is passed as the first argument and the int as the second, in array
	        // order.
	        manager.RemoveNoiseParameter((double)objs[0], (int)objs[1]);
	    }
	}
}
