/*
 * Counts video users in a static list locked on itself, so check-ins, check-outs and counts from
 * different threads do not interleave.
 */
using System.Collections.Generic;
using System.Threading;

namespace melvimex
{
	public class PerformanceManager
	{
		static private List<object> trial_resouce_check = new List<object>();

		static public void checkInVideo(object key)
		{
			Monitor.Enter(trial_resouce_check);
			try
			{
				trial_resouce_check.Add(key);
			}
			finally
			{
				Monitor.Exit(trial_resouce_check);
			}
		}

		static public void checkOutVideo(object key)
		{
			Monitor.Enter(trial_resouce_check);
			try
			{
				trial_resouce_check.Remove(key);
			}
			finally
			{
				Monitor.Exit(trial_resouce_check);
			}
		}

		/// <summary>
		/// Counts every entry not identical by reference to my, so duplicate check-ins by another
		/// key each count once.
		/// </summary>
		static public int getVideoCount(object my)
		{
			Monitor.Enter(trial_resouce_check);

			int count = 0;
			try
			{
				foreach (object o in trial_resouce_check)
				{
					if (o == my)
					{
						continue;
					}
					count++;
				}
			}
			finally
			{
				Monitor.Exit(trial_resouce_check);
			}

			return count;
		}
	}
}
