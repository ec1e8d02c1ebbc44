/*
 * xUnit tests for WeakEvent and WeakDelegate over EventHandler. The shared Listener records each
 * call, and the Event subclass exposes how many handler entries remain. Subscribe creates a
 * listener whose only strong reference ends with that call, so Collect can reclaim it, letting
 * tests check that dead entries are dropped while static handlers stay. Other tests cover
 * duplicate adds, removal of every match and self-removal during Raise.
 */
using System;
using System.Runtime.CompilerServices;
using Xunit;

namespace Aldario.Common.WeakEvents.Tests
{
	public class Listener
	{
		public int Calls;
		public object Sender;
		public EventArgs Args;

		public void OnEvent(object sender, EventArgs e)
		{
			Calls++;
			Sender = sender;
			Args = e;
		}

		/// <summary>
		/// Casts sender to the event, so Raise must pass the event itself as sender; it
		/// unsubscribes with a new delegate to the same method.
		/// </summary>
		public void RemoveSelf(object sender, EventArgs e)
		{
			Calls++;
			((WeakEvent<EventHandler>)sender).RemoveHandler(RemoveSelf);
		}
	}

	public class WeakEventTests
	{
		private static int _staticCalls;

		private class Event : WeakEvent<EventHandler>
		{
			public int Count => Handlers.Count;
		}

		private static void OnStatic(object sender, EventArgs e)
		{
			_staticCalls++;
		}

		/// <summary>
		/// NoInlining keeps the listener and handler in this frame, so nothing in the caller holds
		/// them when Collect runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static WeakDelegate<EventHandler> Subscribe(Event ev)
		{
			EventHandler handler = new Listener().OnEvent;
			ev.AddHandler(handler);
			return new WeakDelegate<EventHandler>(handler);
		}

		private static void Collect()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		[Fact]
		public void RaiseCallsInstanceAndStaticHandlersWithSenderAndArgs()
		{
			var ev = new Event();
			var a = new Listener();
			_staticCalls = 0;
			ev.AddHandler(a.OnEvent);
			ev.AddHandler(a.OnEvent);
			ev.AddHandler(OnStatic);
			ev.Raise(this, EventArgs.Empty);
			Assert.Equal(2, a.Calls);
			Assert.Same(this, a.Sender);
			Assert.Same(EventArgs.Empty, a.Args);
			Assert.Equal(1, _staticCalls);
		}

		[Fact]
		public void RemoveHandlerRemovesEveryMatchAndDeadEntriesOnly()
		{
			var ev = new Event();
			var a = new Listener();
			var b = new Listener();
			_staticCalls = 0;
			ev.AddHandler(a.OnEvent);
			ev.AddHandler(b.OnEvent);
			ev.AddHandler(a.OnEvent);
			ev.AddHandler(OnStatic);
			Subscribe(ev);
			Collect();
			ev.RemoveHandler(a.OnEvent);
			// There are five entries before removal: a, b, a, static and the collected one;
			// removing a drops both a entries and the dead one, leaving b and static.
			Assert.Equal(2, ev.Count);
			ev.Raise(this, EventArgs.Empty);
			Assert.Equal(0, a.Calls);
			Assert.Equal(1, b.Calls);
			Assert.Equal(1, _staticCalls);
		}

		[Fact]
		public void CollectedSubscriberIsDroppedOnRaiseAndStaticHandlerStays()
		{
			var ev = new Event();
			_staticCalls = 0;
			Subscribe(ev);
			ev.AddHandler(OnStatic);
			Collect();
			ev.Raise(this, EventArgs.Empty);
			// Raise dropped the collected entry, leaving just the static handler.
			Assert.Equal(1, ev.Count);
			Assert.Equal(1, _staticCalls);
		}

		[Fact]
		public void HandlerCanRemoveItselfDuringRaise()
		{
			var ev = new Event();
			var a = new Listener();
			var b = new Listener();
			ev.AddHandler(a.RemoveSelf);
			ev.AddHandler(b.OnEvent);
			ev.Raise(ev, EventArgs.Empty);
			ev.Raise(ev, EventArgs.Empty);
			Assert.Equal(1, a.Calls);
			Assert.Equal(2, b.Calls);
		}

		[Fact]
		public void WeakDelegateInvokesWhileAliveAndEqualsSameTargetAndMethod()
		{
			var a = new Listener();
			var wd = new WeakDelegate<EventHandler>((EventHandler)a.OnEvent);
			wd.Invoke(this, EventArgs.Empty);
			Assert.Equal(1, a.Calls);
			Assert.Same(this, a.Sender);
			Assert.True(wd.IsAlive);
			Assert.True(wd.Equals(a.OnEvent));
			Assert.False(wd.Equals(a.RemoveSelf));
			Assert.False(wd.Equals(new Listener().OnEvent));
			var st = new WeakDelegate<EventHandler>((EventHandler)OnStatic);
			Assert.True(st.Equals(OnStatic));

			var dead = Subscribe(new Event());
			Collect();
			Assert.False(dead.IsAlive);
			// Invoking a dead delegate must simply return; the test fails only if it throws.
			dead.Invoke(this, EventArgs.Empty);
		}
	}
}
