/*
 * Keeps a list of weakly held handlers, invokes those still alive on Raise, and drops entries
 * whose targets were collected.
 */
using System;
using System.Collections.Generic;

namespace Aldario.Common.WeakEvents
{
	public class WeakEvent<TEventHandler>
	{
		private List<WeakDelegate<TEventHandler>> _handlers;

		public WeakEvent()
		{
			_handlers = new List<WeakDelegate<TEventHandler>>();
		}

		public virtual void AddHandler(TEventHandler handler)
		{
			_handlers.Add(new WeakDelegate<TEventHandler>(handler as Delegate));
		}

		public virtual void RemoveHandler(TEventHandler handler)
		{
			// Also prunes every dead entry, and removes all live copies of the handler, not just
			// the first.
			_handlers.RemoveAll(wd => !wd.IsAlive || wd.Equals(handler));
		}

		public virtual void Raise(object sender, EventArgs e)
		{
			// Iterating a copy lets dead entries be removed from the list mid-loop.
			foreach (WeakDelegate<TEventHandler> wd in _handlers.ToArray())
			{
				if (wd.IsAlive)
				{
					wd.Invoke(sender, e);
				}
				else
				{
					_handlers.Remove(wd);
				}
			}
		}

		protected List<WeakDelegate<TEventHandler>> Handlers => _handlers;

	}
}
