/*
 * Keeps a task's latest state, its highest reported percentage and its log messages, updated
 * through OnChanged, which both constructors hand to the progress reporter. Every report ends by
 * raising OnStateChanged with the current state.
 */
using DraroVia.Common.Progress;
using DraroVia.Common.Tasks;
using System;

namespace DraroVia.Core.Tasks
{
	public class TaskMonitor<T> : ITaskMonitor
		where T : class
	{
		Progress<T> _reporter = null;
		T _value = default;
		MessageLog _log = new MessageLog();
		uint _overallProgress = 0;

		public TaskMonitor()
		{
			_reporter = new ProgressSync<T>(OnChanged);
		}

		public TaskMonitor(T initial)
		{
			_value = initial;
			_reporter = new ProgressSync<T>(OnChanged);
		}

		public object ProgressReporter => _reporter;
		public object State => _value;
		public event EventHandler<object> OnStateChanged;
		public MessageLog Log => _log;
		public uint OverallProgress => _overallProgress;

		private void OnChanged(T value)
		{
			if (value is ITaskProgress p)
			{
				// A report with null progress keeps the previous state but can still log its
				// message.
				if (p.GetProgress() != null)
				{
					_value = value;
					if (p.GetProgress() is uint percent)
					{
						// Progress only rises: at 40, a report of 30 is ignored and 120 is out of
						// range.
						if (percent > _overallProgress && percent <= 100)
						{
							_overallProgress = percent;
						}
					}
				}
				if(p.LogItem != null) { _log.ReportMessage(p.LogItem); }
			}
			else
			{
				_value = value;
			}
			OnStateChanged?.Invoke(this, _value);
		}
	}
}
