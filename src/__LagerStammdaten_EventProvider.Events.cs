/*
 * Implements the two events of __LagerStammdaten_Event by passing each add or remove to the
 * provider's matching helper. Finalize unadvises every sink helper's cookie and then releases the
 * connection point.
 */
namespace ACLagSta
{
    using System.Runtime.InteropServices;


    internal sealed partial class __LagerStammdaten_EventProvider
    {
        /// <summary>
        /// These are explicit implementations, so the events can only be reached through a cast to
        /// __LagerStammdaten_Event.
        /// </summary>
        event __LagerStammdaten_HauptlagerEventHandler __LagerStammdaten_Event.Hauptlager
        {
            add { add_Hauptlager(value); }
            remove { remove_Hauptlager(value); }
        }

        event __LagerStammdaten_DatenchangeEventHandler __LagerStammdaten_Event.Datenchange
        {
            add { add_Datenchange(value); }
            remove { remove_Datenchange(value); }
        }

        public void Finalize()
        {
            // Both fields are set to null inside the lock, so a repeated call finds
            // m_ConnectionPoint null and does nothing.
            lock (this)
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (__LagerStammdaten_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }
    }

}//end of namespace ACLagSta
