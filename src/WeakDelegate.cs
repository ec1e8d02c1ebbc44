/*
 * Holds a delegate's target only through a weak reference and its method directly, so the target
 * can be collected; WeakEvent stores these and invokes them when raised.
 */
using System;
using System.Reflection;

namespace Aldario.Common.WeakEvents
{

	public class WeakDelegate<TDelegate> : IEquatable<TDelegate>
	{
		private WeakReference _targetReference;
		private MethodInfo _method;

		public WeakDelegate(Delegate realDelegate)
		{
			if (realDelegate.Target != null)
			{
				_targetReference = new WeakReference(realDelegate.Target);
			}
			else
			{
				_targetReference = null;
			}
			_method = realDelegate.Method;
		}

		public void Invoke(params object[] args)
		{
			if (_targetReference != null)
			{
				// The local keeps the target reachable during the call; a collected target makes
				// Invoke do nothing.
				var target = _targetReference.Target;
				if (target != null)
					_method.Invoke(target, args);
			}
			else
			{
				_method.Invoke(null, args);
			}
		}

		/// <summary>
		/// Static delegates, which have no target, never expire.
		/// </summary>
		public bool IsAlive => _targetReference == null || _targetReference.IsAlive;

		public bool Equals(TDelegate other)
		{
			Delegate otherDelegate = other as Delegate;
			if (otherDelegate == null) return false;
			return otherDelegate.Target == _targetReference?.Target &&
					otherDelegate.Method.Equals(_method);
		}

	}

}
