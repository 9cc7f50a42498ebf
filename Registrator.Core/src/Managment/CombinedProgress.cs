/*
 * Merges several integer progress reporters into one percentage. Each child's ProgressChanged
 * event stores the child's latest value, capped at 100, in the slot matching the child's array
 * position. The mean of all slots is then reported through the base Progress, which invokes the
 * supplied action.
 */
using System;

namespace Registrator.Core.Managment
{
	class CombinedProgress : Progress<int>
	{
		private Progress<int>[] progresses;
		private Action<int> combinedProgressAction;
		int[] progressesValues;

		public CombinedProgress(Action<int> combinedProgressAction, params Progress<int>[] progresses) : base(combinedProgressAction)
		{
			progressesValues = new int[progresses.Length];
			this.progresses = progresses;
			this.combinedProgressAction = combinedProgressAction;
			foreach (var item in progresses)
			{
				item.ProgressChanged += Item_ProgressChanged;
			}
		}

		~CombinedProgress()
		{
			foreach (var item in progresses)
			{
				item.ProgressChanged -= Item_ProgressChanged;
			}
		}

		private void Item_ProgressChanged(object sender, int e)
		{
			var progress = sender as Progress<int>;
			var index = Array.IndexOf(this.progresses, progress);
			progressesValues[index] = e < 100 ? e : 100;
			OnReport(CalculateTotalProgress(progressesValues));
		}

		private int CalculateTotalProgress(int[] values)
		{
			var sum = 0;
			foreach (var item in values)
			{
				sum += item;
			}

			double maxSum = values.Length * 100.0;
			// Example: three children at 100, 50 and 0 give a sum of 150 over a maxSum of 300, so
			// 50 is reported.
			return (int)(sum * 100.0 / maxSum);
		}
	}
}
