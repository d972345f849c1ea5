/*
 * Drives the event provider by hand against LagerStammdatenControl, which exposes the events'
 * connection point, showing the run a host would see. It builds the provider for the control,
 * subscribes one handler to each event and raises each event twice. The Hauptlager handler
 * rewrites its ref argument, and the control keeps that value. It then removes both handlers, adds
 * one again and disposes the provider, printing the control's sink and reference counts after each
 * step.
 */
using System;
using System.Runtime.InteropServices;
using ACLagSta;

class Program
{
	static void Main()
	{
		// The host's part: the runtime creates the provider that ComEventInterface names for a
		// control cast to __LagerStammdaten_Event.
		LagerStammdatenControl control = new LagerStammdatenControl();
		// The interface's ComEventInterfaceAttribute names the provider type; indexing [0] throws
		// if the attribute is absent.
		Type providerType = ((ComEventInterfaceAttribute)typeof(__LagerStammdaten_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0]).EventProvider;
		__LagerStammdaten_Event events = (__LagerStammdaten_Event)Activator.CreateInstance(providerType, control);

		int datenchangeCount = 0;
		__LagerStammdaten_HauptlagerEventHandler hauptlager = delegate(ref string wert)
		{
			Console.WriteLine("Hauptlager handler got: " + wert);
			// Worked value: "Lager 1" comes back as "Lager 1-Zentral", which HauptlagerAusloesen
			// stores in control.Hauptlager.
			wert = wert + "-Zentral";
		};
		__LagerStammdaten_DatenchangeEventHandler datenchange = delegate { datenchangeCount++; };
		events.Hauptlager += hauptlager;
		events.Datenchange += datenchange;

		control.HauptlagerAusloesen("Lager 1");
		Console.WriteLine("Control's Hauptlager now: " + control.Hauptlager);
		control.HauptlagerAusloesen("Lager 2");
		Console.WriteLine("Control's Hauptlager now: " + control.Hauptlager);
		control.DatenchangeAusloesen();
		control.DatenchangeAusloesen();
		Console.WriteLine("Datenchange ran " + datenchangeCount + " times");

		events.Hauptlager -= hauptlager;
		events.Datenchange -= datenchange;
		// With both handlers gone, no sinks should remain and the connection point should hold no
		// references.
		Console.WriteLine("After removing: " + control.Verbindungen + " sinks connected, " + control.Referenzen + " references to the connection point");

		events.Hauptlager += hauptlager;
		Console.WriteLine("Added again: " + control.Verbindungen + " sinks connected");
		((IDisposable)events).Dispose();
		Console.WriteLine("After Dispose: " + control.Verbindungen + " sinks connected, " + control.Referenzen + " references to the connection point");
	}
}
