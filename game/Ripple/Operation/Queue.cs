/*
 * Runs Entry objects on the thread pool, at most four at once, and parks the rest. Add claims a
 * running slot or queues the entry, and when one finishes, Finish passes its slot straight to the
 * next waiting entry. Worker threads only record progress and completion under the lock. Update
 * takes them out and runs the callbacks on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Ripple.Operation
{
	/// <summary>
	/// Runs entries in the background, a few at a time, and hands their progress and completion
	/// to the thread that calls Update, in the order they happened.
	/// </summary>
	public class Queue
	{
		private const int MaxRunning = 4;

		private readonly object sync = new object();

		private readonly LinkedList<Entry> waiting = new LinkedList<Entry>();

		private readonly List<Entry> progressed = new List<Entry>();

		private readonly List<Entry> finished = new List<Entry>();

		private int running;

		public void Add(Entry entry, bool first = true)
		{
			lock (sync)
			{
				entry.queue = this;
				if (running >= MaxRunning)
				{
					// With first set, the new entry goes ahead of everything already waiting.
					if (first)
					{
						waiting.AddFirst(entry);
					}
					else
					{
						waiting.AddLast(entry);
					}
					return;
				}
				running++;
			}
			Start(entry);
		}

		public void Update()
		{
			List<KeyValuePair<Entry, float>> moved = new List<KeyValuePair<Entry, float>>();
			Entry[] done;
			lock (sync)
			{
				// Progress from one Update to the next collapses to the latest value per entry.
				foreach (Entry entry in progressed)
				{
					moved.Add(new KeyValuePair<Entry, float>(entry, entry.progress));
				}
				progressed.Clear();
				done = finished.ToArray();
				finished.Clear();
			}
			foreach (KeyValuePair<Entry, float> item in moved)
			{
				Entry entry = item.Key;
				// A value equal to the last one reported raises no callbacks.
				if (entry.reported == item.Value)
				{
					continue;
				}
				entry.reported = item.Value;
				// Callbacks run from a copy, so one may add or remove callbacks. An exception is
				// logged and the rest still run.
				foreach (Action<Entry, float> callback in entry.OnProgress.ToArray())
				{
					try
					{
						callback(entry, item.Value);
					}
					catch (Exception e)
					{
						Debug.LogError(e);
					}
				}
			}
			// Completions are delivered after all progress callbacks of the same Update.
			foreach (Entry entry in done)
			{
				foreach (Action<Entry> callback in entry.OnComplete.ToArray())
				{
					try
					{
						callback(entry);
					}
					catch (Exception e)
					{
						Debug.LogError(e);
					}
				}
			}
		}

		internal void SetProgress(Entry entry, float p)
		{
			lock (sync)
			{
				entry.progress = p;
				if (!progressed.Contains(entry))
				{
					progressed.Add(entry);
				}
			}
		}

		private void Start(Entry entry)
		{
			Task.Run(async () =>
			{
				try
				{
					await entry.Run();
				}
				finally
				{
					// Runs even when Run throws, so the slot is freed and OnComplete still fires.
					Finish(entry);
				}
			});
		}

		private void Finish(Entry entry)
		{
			Entry next = null;
			lock (sync)
			{
				finished.Add(entry);
				if (waiting.Count > 0)
				{
					next = waiting.First.Value;
					// The slot passes to the next entry, so running stays unchanged.
					waiting.RemoveFirst();
				}
				else
				{
					running--;
				}
			}
			if (next != null)
			{
				Start(next);
			}
		}
	}
}
