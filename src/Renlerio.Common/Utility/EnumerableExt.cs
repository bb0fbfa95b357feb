using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Renlerio.Common.Utility
{
	/// <summary>
	/// Extension methods of sequences.
	/// </summary>
	public static class EnumerableExt
	{
		/// <summary>
		/// The items of each sequence in turn.
		/// </summary>
		public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> sequences)
		{
			return sequences.SelectMany(s => s);
		}

		/// <summary>
		/// Starts every task and hands them back in the order they complete, so awaiting each in
		/// turn gives the results as they finish.
		/// </summary>
		public static IEnumerable<Task<T>> Interleaved<T>(this IEnumerable<Task<T>> tasks)
		{
			var inputs = tasks.ToList();
			var sources = inputs.Select(t => new TaskCompletionSource<T>()).ToList();
			var next = -1;

			foreach (var input in inputs)
			{
				input.ContinueWith(completed =>
				{
					var source = sources[Interlocked.Increment(ref next)];
					if (completed.IsFaulted)
						source.TrySetException(completed.Exception.InnerExceptions);
					else if (completed.IsCanceled)
						source.TrySetCanceled();
					else
						source.TrySetResult(completed.Result);
				}, TaskContinuationOptions.ExecuteSynchronously);
			}

			return sources.Select(s => s.Task);
		}
	}
}
