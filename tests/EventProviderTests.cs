/*
 * xUnit tests for the event provider, run against LagerStammdatenControl. CreateProvider builds
 * the provider the way the runtime does. Each test subscribes handlers, raises events through the
 * control, and checks three things: the values that handlers return, how many times each handler
 * ran, and the control's Verbindungen and Referenzen counts. Between them they cover ref values
 * passed back, several handlers on one event, removal order, disposal and a container that is
 * refused.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace ACLagSta.Tests
{
	public class EventProviderTests
	{
		/// <summary>
		/// xUnit creates a new class instance for each test, so every test starts with a control
		/// that has no sinks.
		/// </summary>
		readonly LagerStammdatenControl m_Control = new LagerStammdatenControl();

		// As the runtime does for a control cast to __LagerStammdaten_Event.
		static object CreateProvider(object container)
		{
			Type providerType = ((ComEventInterfaceAttribute)typeof(__LagerStammdaten_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0]).EventProvider;
			return Activator.CreateInstance(providerType, container);
		}

		[Fact]
		public void HauptlagerValueAssignedByHandlerGoesBackToControl()
		{
			__LagerStammdaten_Event events = (__LagerStammdaten_Event)CreateProvider(m_Control);
			string received = null;
			// The handler sees "Süd" and sets wert to "Nord"; HauptlagerAusloesen stores the value
			// it gets back.
			events.Hauptlager += delegate(ref string wert) { received = wert; wert = "Nord"; };
			m_Control.HauptlagerAusloesen("Süd");
			Assert.Equal("Süd", received);
			Assert.Equal("Nord", m_Control.Hauptlager);
		}

		[Fact]
		public void SinkWithoutHauptlagerHandlerHandsValueBackUnchanged()
		{
			((__LagerStammdaten_Event)CreateProvider(m_Control)).Datenchange += delegate { };
			// Subscribing only Datenchange still advises a sink that receives Hauptlager, and that
			// sink must leave wert unchanged.
			m_Control.HauptlagerAusloesen("Süd");
			Assert.Equal("Süd", m_Control.Hauptlager);
		}

		[Fact]
		public void DatenchangeRunsEveryHandlerEachTime()
		{
			__LagerStammdaten_Event events = (__LagerStammdaten_Event)CreateProvider(m_Control);
			int first = 0, second = 0;
			events.Datenchange += delegate { first++; };
			events.Datenchange += delegate { second++; };
			m_Control.DatenchangeAusloesen();
			m_Control.DatenchangeAusloesen();
			Assert.Equal(2, first);
			Assert.Equal(2, second);
		}

		[Fact]
		public void RemoveTakesFirstMatchingSinkAndLastRemoveReleasesConnectionPoint()
		{
			__LagerStammdaten_Event events = (__LagerStammdaten_Event)CreateProvider(m_Control);
			int hauptlagerCalls = 0, datenchangeCalls = 0;
			__LagerStammdaten_HauptlagerEventHandler hauptlager = delegate(ref string wert) { hauptlagerCalls++; };
			__LagerStammdaten_DatenchangeEventHandler datenchange = delegate { datenchangeCalls++; };
			// Removing handlers from a provider that has no sinks must not throw.
			events.Hauptlager -= hauptlager;
			events.Datenchange -= datenchange;

			// Each remove below passes a sink of the other event first.
			events.Hauptlager += hauptlager;
			events.Datenchange += datenchange;
			events.Datenchange -= datenchange;
			events.Datenchange += datenchange;
			events.Hauptlager += hauptlager;
			events.Hauptlager -= hauptlager;
			m_Control.HauptlagerAusloesen("Süd");
			m_Control.DatenchangeAusloesen();
			// Trace: sink 1 (H) and sink 2 (D) are added. Removing D drops sink 2, and sinks 3 (D)
			// and 4 (H) follow. Removing H then drops sink 1, the first match, so sinks 3 and 4
			// each run once.
			Assert.Equal(1, hauptlagerCalls);
			Assert.Equal(1, datenchangeCalls);
			Assert.Equal(2, m_Control.Verbindungen);

			events.Hauptlager -= hauptlager;
			events.Datenchange -= datenchange;
			Assert.Equal(0, m_Control.Verbindungen);
			// Removing the last sinks must also release the connection point, which brings
			// Referenzen back to zero.
			Assert.Equal(0, m_Control.Referenzen);

			// Subscribing again after a full release must connect anew.
			events.Datenchange += datenchange;
			m_Control.DatenchangeAusloesen();
			Assert.Equal(2, datenchangeCalls);
		}

		[Fact]
		public void DisposeUnadvisesEverySinkAndReleasesConnectionPoint()
		{
			// Dispose on a provider with no subscriptions must be harmless, and the provider must
			// still work afterwards.
			object provider = CreateProvider(m_Control);
			((IDisposable)provider).Dispose();
			__LagerStammdaten_Event events = (__LagerStammdaten_Event)provider;
			events.Hauptlager += delegate(ref string wert) { };
			events.Datenchange += delegate { };
			((IDisposable)provider).Dispose();
			Assert.Equal(0, m_Control.Verbindungen);
			Assert.Equal(0, m_Control.Referenzen);
		}

		[Fact]
		public void ContainerThatIsNoConnectionPointContainerIsRefused()
		{
			// Activator.CreateInstance wraps the exception from the provider's constructor, so the
			// expected InvalidCastException is the inner exception.
			TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => CreateProvider(new object()));
			Assert.IsType<InvalidCastException>(e.InnerException);
		}
	}
}
