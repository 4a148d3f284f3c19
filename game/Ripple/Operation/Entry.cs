using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ripple.Operation
{
	/// <summary>
	/// A unit of work run by a Queue. Its callbacks run on the thread that calls Queue.Update.
	/// </summary>
	public class Entry
	{
		public List<Action<Entry>> OnComplete = new List<Action<Entry>>();

		public List<Action<Entry, float>> OnProgress = new List<Action<Entry, float>>();

		internal Queue queue;

		internal float progress;

		internal float reported = -1f;

		internal virtual Task Run()
		{
			return Task.CompletedTask;
		}

		protected void ReportProgress(float p)
		{
			if (queue != null)
			{
				queue.SetProgress(this, p);
			}
		}
	}
}
