/*
 * Lets .NET code attach delegates to events raised by a COM object through its connection point,
 * and declares the enums of hit kinds, step factors, draw methods, cursor styles and features used
 * with it. The constructor keeps the object's connection point container. The first add looks up
 * the connection point, and each add registers a new sink helper with Advise and keeps it, with
 * its cookie and one delegate, in a shared list. A remove drops the first helper holding an equal
 * delegate for its event and calls Unadvise; removing the last helper releases the connection
 * point. All fourteen add and remove pairs lock on the provider instance.
 */
namespace ScanViewLib {
    internal sealed partial class _IScanViewerEvents_EventProvider : _IScanViewerEvents_Event, System.IDisposable {
        /// <summary>
        /// Set once by the constructor and never changed. Init calls through it, so a provider
        /// built from null fails on its first add.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink helper per successful add, in the order added, shared by all fourteen
        /// events. It is null before the first add and again after the last helper is removed, and
        /// the remove methods test that before searching.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null until the first add and again after the last remove. The add methods treat null as
        /// the sign that Init must run. The remove methods only reach this field through a non-null
        /// helper list, so the two fields are set and cleared together.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for the event interface and starts an empty helper list.
        /// Only the add methods call it, under the lock, when no connection point is held. If
        /// FindConnectionPoint throws, neither field is changed, so the next add simply tries
        /// again.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint = null;
            // Interface ID of the event interface, built from sixteen bytes in the layout the Guid
            // byte-array constructor expects. It is a local variable because FindConnectionPoint
            // takes it by ref.
            System.Guid _IID__IScanViewerEvents = new System.Guid(new byte[] {
                                                                      0xcd,
                                                                      0x6d,
                                                                      0x76,
                                                                      0xd4,
                                                                      0x24,
                                                                      0xd0,
                                                                      0x9b,
                                                                      0x40,
                                                                      0x9e,
                                                                      0x08,
                                                                      0x0d,
                                                                      0xbe,
                                                                      0x3a,
                                                                      0x45,
                                                                      0x26,
                                                                      0x11
                                                                  });

            m_ConnectionPointContainer.FindConnectionPoint(ref _IID__IScanViewerEvents, out connectionPoint);
            // Stored before the list is created. Both fields must be set before the calling add
            // goes on to Advise and Add.
            m_ConnectionPoint = connectionPoint;
            // A new list is made each time Init runs, so helpers from an earlier connection point,
            // which were all removed before it was released, never share a list with the new one.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Registers one more COM sink for the handler. Under the lock it runs Init if needed,
        /// creates a sink helper, calls Advise to get the cookie for this registration, stores the
        /// cookie and handler on the helper, and appends the helper to the list. Each call makes a
        /// separate helper, so adding the same handler twice makes two registrations, and two
        /// removes are needed to undo them.
        /// </summary>
        public void add_MouseMove(_IScanViewerEvents_MouseMoveEventHandler handler) {
            // lockTaken turns true only once Monitor.Enter has taken the lock. This lets the
            // finally block exit the monitor only if it was entered, even when Enter itself is cut
            // short by an exception.
            bool lockTaken = false;
            try {
                // Locking on the provider instance makes every add and remove on this provider run
                // one at a time. As a result, Init cannot run twice at once and no two threads
                // change the list together.
                System.Threading.Monitor.Enter(this, ref lockTaken);
                // This is null both before the first add and after the last remove. In either case
                // Init builds the connection point and a fresh list.
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                // Advise hands the helper to the COM object as its event sink and returns the
                // cookie. If Advise throws, the helper never reaches the list, and the finally
                // block still releases the lock.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                // The cookie is all Unadvise needs later, so it is kept on the helper that the
                // remove methods will find.
                sinkHelper.m_dwCookie = cookie;
                // Only this event's delegate field is set here. remove_MouseMove finds the helper
                // by comparing this field, so removes for other events look at their own fields
                // instead.
                sinkHelper.m_MouseMoveDelegate = handler;
                // Appended at the end. Because the remove methods scan from index 0, the oldest
                // matching registration is removed first.
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Undoes one earlier add_MouseMove that used an equal handler. Under the lock it scans the
        /// list from the front, and at the first helper whose MouseMove delegate equals the
        /// handler, it removes that helper, unadvises its cookie and stops. A handler that was
        /// never added, or a call made when no list exists, changes nothing and raises no error.
        /// </summary>
        public void remove_MouseMove(_IScanViewerEvents_MouseMoveEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                // Null before any add and after the last helper was removed; in that case there is
                // nothing to unregister.
                if (m_aEventSinkHelpers != null) {
                    // Count is read once, before any removal. The loop never reads past the
                    // shortened list because it breaks right after RemoveAt.
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        // Delegate Equals compares the target object and the method, so a new
                        // delegate made from the same instance method matches the one that was
                        // added. A null handler matches nothing.
                        if ((sinkHelper.m_MouseMoveDelegate != null) && (sinkHelper.m_MouseMoveDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            // Unadvise with the stored cookie cancels only the registration that
                            // Advise made for this helper. Other helpers, even ones for the same
                            // event, keep their own registrations.
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // count was read before RemoveAt, so a value of 1 means the list is
                            // now empty. Example: with a MouseMove helper and an ItemHit helper,
                            // removing the MouseMove one sees count 2 and keeps the connection
                            // point; removing the ItemHit one afterwards sees count 1 and releases
                            // it.
                            if (count == 1) {
                                // Releases the runtime wrapper's reference to the connection
                                // point. The field is nulled right after, so no later call uses
                                // the released object.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                // Nulling the list as well makes later removes stop at the null
                                // check and sends the next add through Init, which builds a new
                                // list.
                                m_aEventSinkHelpers = null;
                            }
                            // Stops after the first match, so one call removes one registration
                            // even if the same handler was added several times.
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as add_MouseMove but stores the handler in the ItemHit field. It
        /// shares the one connection point and list with every other event, so an ItemHit add that
        /// follows a MouseMove add skips Init.
        /// </summary>
        public void add_ItemHit(_IScanViewerEvents_ItemHitEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_ItemHitDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as remove_MouseMove but matches on the ItemHit field. Helpers of
        /// other events are skipped unless their ItemHit field holds a delegate equal to the
        /// handler.
        /// </summary>
        public void remove_ItemHit(_IScanViewerEvents_ItemHitEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        // Example: with the list [MouseMove A, ItemHit B, ItemHit B],
                        // remove_ItemHit(B) sees count 3, skips index 0, removes index 1 and
                        // unadvises its cookie. One ItemHit B registration stays.
                        if ((sinkHelper.m_ItemHitDelegate != null) && (sinkHelper.m_ItemHitDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers an ItemRClick sink the same way. If Init or Advise throws, the exception
        /// leaves after the lock is released, and the list gains no helper.
        /// </summary>
        public void add_ItemRClick(_IScanViewerEvents_ItemRClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_ItemRClickDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same search and release as the other remove methods, matching on the ItemRClick field.
        /// The release depends on the list as a whole, so it happens only when no helper of any
        /// event is left.
        /// </summary>
        public void remove_ItemRClick(_IScanViewerEvents_ItemRClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_ItemRClickDelegate != null) && (sinkHelper.m_ItemRClickDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers an ItemLClick sink. The lock is held across the COM calls in Init and Advise,
        /// so any other add or remove on this provider waits until those calls return.
        /// </summary>
        public void add_ItemLClick(_IScanViewerEvents_ItemLClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_ItemLClickDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the ItemLClick field. If the helper it removes is the last of any event, the
        /// shared connection point is released for every event, not only ItemLClick.
        /// </summary>
        public void remove_ItemLClick(_IScanViewerEvents_ItemLClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_ItemLClickDelegate != null) && (sinkHelper.m_ItemLClickDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a MouseLUp sink; each call gets its own cookie from Advise.
        /// </summary>
        public void add_MouseLUp(_IScanViewerEvents_MouseLUpEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_MouseLUpDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the MouseLUp field, and removes at most one registration per call.
        /// </summary>
        public void remove_MouseLUp(_IScanViewerEvents_MouseLUpEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_MouseLUpDelegate != null) && (sinkHelper.m_MouseLUpDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a MouseLeave sink and stores the handler in the MouseLeave field.
        /// </summary>
        public void add_MouseLeave(_IScanViewerEvents_MouseLeaveEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_MouseLeaveDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the MouseLeave field. If nothing matches, the list, the registrations and the
        /// connection point are left as they were.
        /// </summary>
        public void remove_MouseLeave(_IScanViewerEvents_MouseLeaveEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_MouseLeaveDelegate != null) && (sinkHelper.m_MouseLeaveDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a MouseRUp sink. After a full release, this runs Init again and gets a new
        /// connection point.
        /// </summary>
        public void add_MouseRUp(_IScanViewerEvents_MouseRUpEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_MouseRUpDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the MouseRUp field. The count check that triggers the release counts helpers
        /// of all events, not only MouseRUp.
        /// </summary>
        public void remove_MouseRUp(_IScanViewerEvents_MouseRUpEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_MouseRUpDelegate != null) && (sinkHelper.m_MouseRUpDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a DblLClick sink and stores the handler in the DblLClick field.
        /// </summary>
        public void add_DblLClick(_IScanViewerEvents_DblLClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_DblLClickDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the DblLClick field. The helper is removed from the list before its cookie is
        /// passed to Unadvise.
        /// </summary>
        public void remove_DblLClick(_IScanViewerEvents_DblLClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_DblLClickDelegate != null) && (sinkHelper.m_DblLClickDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a DblRClick sink in the same way as the other add methods.
        /// </summary>
        public void add_DblRClick(_IScanViewerEvents_DblRClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_DblRClickDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the DblRClick field, scanning oldest first.
        /// </summary>
        public void remove_DblRClick(_IScanViewerEvents_DblRClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_DblRClickDelegate != null) && (sinkHelper.m_DblRClickDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a ScanClick sink and stores the handler in the ScanClick field.
        /// </summary>
        public void add_ScanClick(_IScanViewerEvents_ScanClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_ScanClickDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the ScanClick field. A call made before any add finds the list null and
        /// returns at once.
        /// </summary>
        public void remove_ScanClick(_IScanViewerEvents_ScanClickEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_ScanClickDelegate != null) && (sinkHelper.m_ScanClickDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a ScanRange sink and stores the handler in the ScanRange field.
        /// </summary>
        public void add_ScanRange(_IScanViewerEvents_ScanRangeEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_ScanRangeDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the ScanRange field; one call undoes one earlier add.
        /// </summary>
        public void remove_ScanRange(_IScanViewerEvents_ScanRangeEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_ScanRangeDelegate != null) && (sinkHelper.m_ScanRangeDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a ChangeYFactor sink and stores the handler in the ChangeYFactor field.
        /// </summary>
        public void add_ChangeYFactor(_IScanViewerEvents_ChangeYFactorEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_ChangeYFactorDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the ChangeYFactor field with delegate Equals, so a delegate made from the
        /// same method and target is enough to match.
        /// </summary>
        public void remove_ChangeYFactor(_IScanViewerEvents_ChangeYFactorEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_ChangeYFactorDelegate != null) && (sinkHelper.m_ChangeYFactorDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a CursorMove sink and stores the handler in the CursorMove field.
        /// </summary>
        public void add_CursorMove(_IScanViewerEvents_CursorMoveEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_CursorMoveDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the CursorMove field and unadvises only the helper it removes.
        /// </summary>
        public void remove_CursorMove(_IScanViewerEvents_CursorMoveEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_CursorMoveDelegate != null) && (sinkHelper.m_CursorMoveDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers a PaneChange sink, the last of the fourteen events this provider handles.
        /// </summary>
        public void add_PaneChange(_IScanViewerEvents_PaneChangeEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _IScanViewerEvents_SinkHelper sinkHelper = new _IScanViewerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_PaneChangeDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Matches on the PaneChange field, releasing the connection point when that helper was the
        /// only one left.
        /// </summary>
        public void remove_PaneChange(_IScanViewerEvents_PaneChangeEventHandler handler) {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++) {
                        _IScanViewerEvents_SinkHelper sinkHelper = ((_IScanViewerEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((sinkHelper.m_PaneChangeDelegate != null) && (sinkHelper.m_PaneChangeDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Only keeps the container; nothing is looked up until the first add. The cast throws
        /// InvalidCastException when the object does not implement IConnectionPointContainer. A
        /// null container passes the cast but makes the first add fail inside Init.
        /// </summary>
        public _IScanViewerEvents_EventProvider(object container) {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }

        /// <summary>
        /// Calls Finalize directly and then GC.SuppressFinalize, so the garbage collector does not
        /// run the finalizer again for this instance after Dispose.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}


namespace ScanViewLib {
    using System.Runtime.InteropServices;

    /// <summary>
    /// GuidAttribute gives the enum a fixed GUID for COM interop, instead of one the runtime would
    /// generate.
    /// </summary>
    [Guid("CEFA4FCC-FB73-4801-AB12-8F6BFFD7E4B2")]
    public enum HitTypes {
        /// <summary>
        /// The only negative value. No member is 0, so default(HitTypes) prints as "0" and equals
        /// none of these names, including htNone.
        /// </summary>
        htNone = -1,
        htSpot = 1,
        htMassMark = 2,
        htDenovoIon = 3,
        htDenovoSequence = 4,
        htFragmentSequence = 5,
        htFragmentIon = 6,
        htText = 7,
        htDigest = 8,
        htPeak = 9,
        htSeqTagSegment = 10,
        htSequenceExtend = 11,
        /// <summary>
        /// Highest of the run 1 to 12; the extra names declared below go on at 13 to 15.
        /// </summary>
        htSeqTagStart = 12,
        // Names the callers use for the values above.
        mvMassHit = htMassMark,
        /// <summary>
        /// Has the same value, 9, as htPeak. A switch cannot have case labels for both, and an
        /// equality test against either name is true for both.
        /// </summary>
        PEAKLIST = htPeak,
        /// <summary>
        /// Two more names for 10, making three in all with htSeqTagSegment. A switch can hold only
        /// one case label for 10, and Enum.ToString on 10 may return any of the three.
        /// </summary>
        mvSequenceHit = htSeqTagSegment, SEQUENCETAG = htSeqTagSegment,
        // Hit kinds the callers name that have no value above.
        mvChargeHit = 13, HitScanOriginal = 14, HitScanConverted = 15,
    }

    /// <summary>
    /// No member is 0, so an uninitialised FactorTypes field holds a value with no name. The named
    /// values run 1 to 7.
    /// </summary>
    public enum FactorTypes {
        ftUp = 1,
        ftDown = 2,
        /// <summary>
        /// factorHome below shares the value 3, so comparisons against either name give the same
        /// result.
        /// </summary>
        ftHome = 3,
        ftSpectrumHome = 4,
        ftEnd = 5,
        ftLargeUp = 6,
        ftLargeDown = 7,
        // Names the callers use for the values above.
        factorHome = ftHome,
    }

    /// <summary>
    /// default(DrawMethods) is 0, which is both DrawAsLine and Line. dmParallel adds the value 2.
    /// </summary>
    public enum DrawMethods {
        DrawAsLine = 0,
        DrawAsSolid = 1,
        // Names the callers use for the values above.
        Line = DrawAsLine, Solid = DrawAsSolid,
        // A method the callers name that has no value above.
        dmParallel = 2,
    }

    /// <summary>
    /// Zero is csNone, also named None, so a default CursorStyles has a name. Values 0 to 4 have
    /// two names each, and 5 to 9 have one.
    /// </summary>
    public enum CursorStyles {
        csNone = 0,
        csSolid = 1,
        csDot = 2,
        csDash = 3,
        /// <summary>
        /// Also named ms_CursorDashDotDash below; because both are 4, Enum.ToString on 4 may return
        /// either name.
        /// </summary>
        csDashDot = 4,
        // Names the callers use for the values above.
        None = csNone, ms_CursorSolid = csSolid, ms_CursorDot = csDot, ms_CursorDash = csDash, ms_CursorDashDotDash = csDashDot,
        // Styles the callers name that have no value above.
        csDisjoint = 5, Cross = 6, Cursor = 7, Vertical = 8, Horizontal = 9,
    }

    /// <summary>
    /// Starts at 1 with no member for 0. The values run without gaps from 1 to 17.
    /// </summary>
    public enum Features {
        feaChargeStateRuler = 1,
        feaShiftLeftDrag = 2,
        feaCursor = 3,
        feaDistance = 4,
        /// <summary>
        /// Example: a check of value &lt; feaMax accepts 1 to 4 and rejects feaMax itself and every
        /// value from 6 to 17.
        /// </summary>
        feaMax = 5,
        // Features the callers name that have no value above; they lie past feaMax.
        F_CALIBRATION = 6, F_FINXCURRUN = 7, F_DEISOTOPED = 8, F_MOBILOGRAM = 9,
        /// <summary>
        /// Values 10 to 13.
        /// </summary>
        FEATURE_POINTSELECTION = 10, FEATURE_REGIONSELECTION = 11, FEATURE_REGIONZOOM = 12, FEATURE_CONTINUOUSZOOM = 13,
        /// <summary>
        /// Values 14 to 17, the highest in the enum.
        /// </summary>
        ZoomFeature = 14, SpectrumZoomFeature = 15, VariableTickerFeature = 16, GroupZoomFeature = 17,
    }
}
