using System;
using System.Collections.Generic;

namespace Seltezo.Framework.Events
{
	/// <summary>
	/// Manages subscription to events
	/// </summary>
	/// <typeparam name="T">Type of the expected event args</typeparam>
	public class EventManager<T> : IDisposable where T : EventArgs
	{
		/// <summary>
		/// Mirrors the handlers attached to _event so that Clear can detach each one.
		/// </summary>
		private readonly List<EventHandler<T>> _subscribers;

		private event EventHandler<T> _event;
		private bool _isDisposed;

		public EventManager()
		{
			_subscribers = new List<EventHandler<T>>();
		}

		/// <summary>
		/// Subscribe to event
		/// </summary>
		/// <param name="subscriber">Function to subscribe to event</param>
		public void Subscribe(EventHandler<T> subscriber)
		{
			// Delegate equality means the same method on the same target counts as a duplicate and
			// is attached only once.
			if (!_subscribers.Contains(subscriber))
			{
				_event += subscriber;
				_subscribers.Add(subscriber);
			}
		}

		/// <summary>
		/// Unsubscribe to event
		/// </summary>
		/// <param name="subscriber">Existing function to unsubscribe to event</param>
		public void Unsubscribe(EventHandler<T> subscriber)
		{
			// Handlers that were never subscribed are ignored.
			if (_subscribers.Contains(subscriber))
			{
				_event -= subscriber;
				_subscribers.Remove(subscriber);
			}
		}

		/// <summary>
		/// Raise event
		/// </summary>
		/// <param name="sender">Event origin</param>
		/// <param name="eventArgs">Event arguments</param>
		public void RaiseEvent(object sender, T eventArgs)
		{
			// With no handlers attached this does nothing.
			_event?.Invoke(sender, eventArgs);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_isDisposed)
			{
				return;
			}

			if (disposing)
			{
				// Disposing only detaches handlers. Later Subscribe and RaiseEvent calls still
				// work.
				Clear();
			}

			_isDisposed = true;
		}

		public void Clear()
		{
			foreach (var subscriber in _subscribers)
			{
				_event -= subscriber;
			}

			_subscribers.Clear();
		}
	}
}
