/*
 * Wraps a parameterless or single-argument action as an MvvmCross command that drops any execution
 * arriving within the timeout of the last accepted one. Both Execute overloads share lastTime, so
 * a call through either throttles the other, and each overload falls back to the other delegate
 * when its own is null.
 */
using System;
using MvvmCross.Commands;

namespace Registrator.UI.Commands
{
	public class MvxRelayCommand : IMvxCommand
	{
		private TimeSpan _timeOut;
		private Action _action;
		private DateTime lastTime;
		private Action<object> _actionArg;

		public MvxRelayCommand(Action action, TimeSpan timeOut)
		{
			this._timeOut = timeOut;
			this._action = action;
		}

		public MvxRelayCommand(Action<object> actionArg, TimeSpan timeOut)
		{
			this._timeOut = timeOut;
			this._actionArg = actionArg;
		}

		public event EventHandler CanExecuteChanged;

		public void RaiseCanExecuteChanged()
		{

		}



		public void Execute()
		{
			// lastTime starts at DateTime.MinValue, so the first call passes; with a 500 ms
			// timeout, a call 300 ms after an accepted one is ignored.
			if (Math.Abs((DateTime.Now - lastTime).TotalMilliseconds) > _timeOut.TotalMilliseconds)
			{
				lastTime = DateTime.Now;
				if (_action != null)
					_action.Invoke();
				else
					_actionArg?.Invoke(null);
			}
		}

		public bool CanExecute()
		{
			return true;
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			if (Math.Abs((DateTime.Now - lastTime).TotalMilliseconds) > _timeOut.TotalMilliseconds)
			{
				lastTime = DateTime.Now;
				if (_actionArg != null)
					_actionArg?.Invoke(parameter);
				else
					_action?.Invoke();
			}

		}
	}
}
