// Stand-in for M-Files' VAF task queues (MFiles.VAF.MultiserverMode): only the members that the vault application
// calls, written from those callers. Jobs run in-process: a background poller starts the queued jobs every poll
// interval, never more at once than the processor's concurrency.
using System;
using System.Collections.Generic;
using System.Threading;
using MFiles.VAF.Configuration.Logging;
using MFiles.VAF.Extensions;

namespace MFiles.VAF.MultiserverMode
{
	/// <summary>
	/// A queued task as its handler gets it.
	/// </summary>
	public class TaskProcessorJob<TDirective>
	{
		public string TaskId { get; set; }

		public string TaskType { get; set; }

		public string QueueId { get; set; }

		public TDirective Directive { get; set; }
	}

	/// <summary>
	/// A task queue with its handler.
	/// </summary>
	public abstract class TaskProcessorBase<TDirective>
		where TDirective : TaskDirectiveWithDisplayName
	{
		private static readonly ILogger logger = LogManager.GetLogger(typeof(TaskProcessorBase<>));

		private readonly Queue<TaskProcessorJob<TDirective>> pending = new Queue<TaskProcessorJob<TDirective>>();

		private readonly Action<TaskProcessorJob<TDirective>> handler;

		private int running;

		protected TaskProcessorBase(string queueId, string taskType, Action<TaskProcessorJob<TDirective>> handler, int maxConcurrency, TimeSpan pollInterval)
		{
			QueueId = queueId;
			TaskType = taskType;
			MaxConcurrency = maxConcurrency;
			PollInterval = pollInterval;
			this.handler = handler;
			new Thread(Poll) { IsBackground = true }.Start();
		}

		public string QueueId { get; }

		public string TaskType { get; }

		public int MaxConcurrency { get; }

		public TimeSpan PollInterval { get; }

		/// <summary>
		/// Queues a task and returns its id.
		/// </summary>
		public string AddTask(TDirective directive)
		{
			var job = new TaskProcessorJob<TDirective> { TaskId = Guid.NewGuid().ToString(), TaskType = TaskType, QueueId = QueueId, Directive = directive };
			lock (pending)
				pending.Enqueue(job);
			logger.Debug($"Queued task {job.TaskId}: {directive.DisplayName}");
			return job.TaskId;
		}

		/// <summary>
		/// Waits until no task is queued or running; false when the timeout passed first.
		/// </summary>
		public bool WaitUntilEmpty(TimeSpan timeout)
		{
			var deadline = DateTime.UtcNow + timeout;
			lock (pending)
			{
				while (pending.Count > 0 || running > 0)
				{
					var left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
						return false;
					Monitor.Wait(pending, left);
				}
				return true;
			}
		}

		private void Poll()
		{
			while (true)
			{
				lock (pending)
				{
					while (pending.Count > 0 && running < MaxConcurrency)
					{
						var job = pending.Dequeue();
						running++;
						ThreadPool.QueueUserWorkItem(_ => Run(job));
					}
				}
				Thread.Sleep(PollInterval);
			}
		}

		private void Run(TaskProcessorJob<TDirective> job)
		{
			try
			{
				handler(job);
			}
			catch (Exception e)
			{
				logger.Error(e, $"Task {job.TaskId} failed: {e.Message}");
			}
			finally
			{
				lock (pending)
				{
					running--;
					Monitor.PulseAll(pending);
				}
			}
		}
	}

	/// <summary>
	/// Runs the queue's tasks one by one, in the order they were queued.
	/// </summary>
	public class SequentialTaskProcessor<TDirective> : TaskProcessorBase<TDirective>
		where TDirective : TaskDirectiveWithDisplayName
	{
		public SequentialTaskProcessor(string queueId, string taskType, Action<TaskProcessorJob<TDirective>> handler, TimeSpan pollInterval)
			: base(queueId, taskType, handler, 1, pollInterval)
		{
		}
	}

	/// <summary>
	/// Runs at most maxConcurrency of the queue's tasks at once.
	/// </summary>
	public class ConcurrentTaskProcessor<TDirective> : TaskProcessorBase<TDirective>
		where TDirective : TaskDirectiveWithDisplayName
	{
		public ConcurrentTaskProcessor(string queueId, string taskType, Action<TaskProcessorJob<TDirective>> handler, int maxConcurrency, TimeSpan pollInterval)
			: base(queueId, taskType, handler, maxConcurrency, pollInterval)
		{
		}
	}
}
