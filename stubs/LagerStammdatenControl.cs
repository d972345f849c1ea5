// Stand-in for the licensed LagerStammdaten ActiveX control, which cannot be had here: only its event
// source. It hands out a connection point for __LagerStammdaten that is a COM object to the runtime
// (a vtable in unmanaged memory) and raises Hauptlager and Datenchange on every advised sink. It cannot
// create LagerStammdatenClass and passes no licence.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ACLagSta
{
	public sealed class LagerStammdatenControl : IConnectionPointContainer
	{
		const int S_OK = 0;
		const int E_NOTIMPL = unchecked((int)0x80004001);
		const int E_NOINTERFACE = unchecked((int)0x80004002);
		const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

		delegate int QueryInterfaceFn(IntPtr self, ref Guid iid, out IntPtr ppv);
		delegate int CountFn(IntPtr self);
		delegate int GuidFn(IntPtr self, out Guid iid);
		delegate int PointerFn(IntPtr self, out IntPtr ppv);
		delegate int AdviseFn(IntPtr self, IntPtr pUnkSink, out int cookie);
		delegate int UnadviseFn(IntPtr self, int cookie);

		static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

		readonly Delegate[] m_aSlots;
		readonly IntPtr m_pConnectionPoint;
		readonly SortedDictionary<int, __LagerStammdaten> m_Sinks = new SortedDictionary<int, __LagerStammdaten>();
		int m_nextCookie;
		GCHandle m_Self;

		/// <summary>
		/// The control's Hauptlager value: what the last sink handed back when Hauptlager was raised.
		/// </summary>
		public string Hauptlager { get; private set; }

		/// <summary>
		/// The connection point's COM reference count; zero once every holder has released it.
		/// </summary>
		public int Referenzen { get; private set; }

		public LagerStammdatenControl()
		{
			m_aSlots = new Delegate[] {
				new QueryInterfaceFn(QueryInterface),
				new CountFn(AddRef),
				new CountFn(Release),
				new GuidFn(GetConnectionInterface),
				new PointerFn(NotImplemented),
				new AdviseFn(Advise),
				new UnadviseFn(Unadvise),
				new PointerFn(NotImplemented)};
			IntPtr vtable = Marshal.AllocHGlobal(IntPtr.Size * m_aSlots.Length);
			for (int index = 0; index < m_aSlots.Length; index++)
			{
				Marshal.WriteIntPtr(vtable, index * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(m_aSlots[index]));
			}
			m_pConnectionPoint = Marshal.AllocHGlobal(IntPtr.Size);
			Marshal.WriteIntPtr(m_pConnectionPoint, vtable);
		}

		/// <summary>
		/// The number of sinks advised now.
		/// </summary>
		public int Verbindungen
		{
			get { return m_Sinks.Count; }
		}

		public void HauptlagerAusloesen(string wert)
		{
			foreach (__LagerStammdaten sink in m_Sinks.Values)
			{
				sink.Hauptlager(ref wert);
			}
			Hauptlager = wert;
		}

		public void DatenchangeAusloesen()
		{
			foreach (__LagerStammdaten sink in m_Sinks.Values)
			{
				sink.Datenchange();
			}
		}

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			if (riid != typeof(__LagerStammdaten).GUID)
			{
				throw new COMException("No connection point for this interface.", CONNECT_E_NOCONNECTION);
			}
			ppCP = (IConnectionPoint)Marshal.GetObjectForIUnknown(m_pConnectionPoint);
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}

		int QueryInterface(IntPtr self, ref Guid iid, out IntPtr ppv)
		{
			if (iid == IID_IUnknown || iid == typeof(IConnectionPoint).GUID)
			{
				ppv = self;
				AddRef(self);
				return S_OK;
			}
			ppv = IntPtr.Zero;
			return E_NOINTERFACE;
		}

		// A COM object lives while it is referenced: the slots' delegates must outlast every holder.
		int AddRef(IntPtr self)
		{
			if (Referenzen == 0)
			{
				m_Self = GCHandle.Alloc(this);
			}
			return ++Referenzen;
		}

		int Release(IntPtr self)
		{
			if (--Referenzen == 0)
			{
				m_Self.Free();
			}
			return Referenzen;
		}

		int GetConnectionInterface(IntPtr self, out Guid iid)
		{
			iid = typeof(__LagerStammdaten).GUID;
			return S_OK;
		}

		int NotImplemented(IntPtr self, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return E_NOTIMPL;
		}

		int Advise(IntPtr self, IntPtr pUnkSink, out int cookie)
		{
			cookie = ++m_nextCookie;
			m_Sinks.Add(cookie, (__LagerStammdaten)Marshal.GetObjectForIUnknown(pUnkSink));
			return S_OK;
		}

		int Unadvise(IntPtr self, int cookie)
		{
			return m_Sinks.Remove(cookie) ? S_OK : CONNECT_E_NOCONNECTION;
		}
	}
}
