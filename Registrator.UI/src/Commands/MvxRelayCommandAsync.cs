/*
 * Runs an asynchronous delegate as an MvvmCross command, ignoring calls within the timeout of the
 * last accepted start.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Registrator.UI.Commands
{
	public class MvxRelayCommandAsync : IMvxCommand
	{
		private TimeSpan _timeOut;
		private Func<Task> _func;
		private DateTime lastTime;

		public MvxRelayCommandAsync(Func<Task> func, TimeSpan timeOut)
		{
			this._timeOut = timeOut;
			this._func = func;
		}

		public event EventHandler CanExecuteChanged;

		public void RaiseCanExecuteChanged()
		{

		}

		public async void Execute()
		{
			if(Math.Abs((DateTime.Now - lastTime).TotalMilliseconds) > _timeOut.TotalMilliseconds)
			{
				// The stamp is set before awaiting, so the interval counts from start, and a slow
				// task can overlap a later accepted call.
				lastTime = DateTime.Now;
				await _func.Invoke();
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

		/// <summary>
		/// The parameter is discarded; throttling is shared with Execute().
		/// </summary>
		public void Execute(object parameter)
		{
			Execute();
		}
	}
}
