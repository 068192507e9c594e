using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

namespace LanvoRa.Framework
{
	/// <summary>
	/// A command that binds to a method of any object
	/// </summary>
	public class ReflectiveCommand : ICommand {
		private readonly object viewModel;
		private readonly MethodInfo executeMethodInfo;
  	        private readonly MethodInfo canExecuteMethodInfo;

		/// <summary>
		/// Create a new ReflectiveCommand for an object
		/// </summary>
		public ReflectiveCommand(object viewModel, MethodInfo executeMethodInfo, MethodInfo canExecuteMethodInfo, EventInfo canExecuteChangedEventInfo)
		{
			this.viewModel = viewModel;
			this.executeMethodInfo = executeMethodInfo;
			this.canExecuteMethodInfo = canExecuteMethodInfo;
			if (canExecuteChangedEventInfo != null)
			{
				canExecuteChangedEventInfo.AddEventHandler(viewModel, new EventHandler(OnCanExecuteChanged));	
			}
		}

		public event EventHandler CanExecuteChanged = delegate {};

		/// <summary>
		/// If the can(exe) method exists, call it
		/// </summary>
		public bool CanExecute(object parameter)
		{
			return canExecuteMethodInfo == null || (bool)CallMethod(canExecuteMethodInfo, parameter);
		}

		public void Execute(object parameter)
		{
			// Execute should not be called when CanExecute returns false ("won't fix - see http://social.msdn.microsoft.com/forums/en-US/wpf/thread/605da6ae-46b3-4842-b0a2-6d77a32a01c1/" 
  	  	        object result = CallMethod(executeMethodInfo, parameter);

  			if (result != null)
  				 {
				var step = result as IStep;
				if (step != null) result = new[] { step };

			    	var resultsAsEnumerable = result as IEnumerable<IStep>;
    				if (resultsAsEnumerable != null)
   				{
      					var enumerator = new StepEnumerator(resultsAsEnumerable);
    					enumerator.Enumerate();
    				}
			    }
		}

		/// <summary>
		/// Call a method by type
		/// </summary>
		private object CallMethod(MethodInfo methodInfo, object parameter)
		{
			object[] parameters = null;
			if (methodInfo.GetParameters().Length == 1)
			parameters = new[] {parameter};
			return methodInfo.Invoke(viewModel, parameters);
		}

		private void OnCanExecuteChanged(object sender, EventArgs e)
		{
			CanExecuteChanged(this, e);
		}
	}
}
