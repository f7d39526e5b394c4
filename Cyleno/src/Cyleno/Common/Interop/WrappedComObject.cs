/*
 * Base for typed wrappers over a late-bound COM object. Derived classes call the protected
 * InvokeMethod, GetProperty and SetProperty helpers, which run Type.InvokeMember on the held
 * object after replacing any wrapper arguments with their native objects. Events flow through the
 * nested types: AttachEventHandler gets or creates one EventSink per sink type, EventProvider
 * keeps one ConnectionPoint per sink, and each ConnectionPoint advises its sink on the object's
 * IConnectionPointContainer, so that the sink's RaiseEvent can invoke the delegates stored by
 * event name. Dispose first tears down the provider, unadvising every sink, and then releases the
 * native object through CloseObject.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel;

namespace Cyleno.Common.Interop
{
    public abstract class WrappedComObject : IDisposable
    {
        public delegate EventSink CreateSinkDelegate(Type type);

        private object m_obj;
        private Type m_type;
        /// <summary>
        /// Serialises the lookup-or-create of sinks in AttachEventHandler and DetachEventHandler,
        /// so two threads cannot both create a sink of one type and make AcceptSink fail on a
        /// duplicate key.
        /// </summary>
        private readonly object m_syncLocker = new object();

        private EventProvider m_eventProvider;

        protected WrappedComObject(object obj)
        {
            // Passing another wrapper makes this one hold the same native object. m_type is the
            // object's runtime type, and later InvokeMember calls bind against it.
            m_obj = Unwrap(obj);
            m_type = m_obj.GetType();
            m_eventProvider = new EventProvider(this);
        }

        protected WrappedComObject(Type type)
        {
            // CreateObject is virtual and runs here, before any derived constructor body, so an
            // override must not depend on fields that a derived constructor sets.
            _CreateObject(type);
            m_eventProvider = new EventProvider(this);
        }

        /// <summary>
        /// For an unregistered ProgID, GetTypeFromProgID returns null, and the default CreateObject
        /// then throws ArgumentNullException from Activator.CreateInstance.
        /// </summary>
        protected WrappedComObject(string progID): this(Type.GetTypeFromProgID(progID))
        {
        }

        #region IDisposable Implementasion

        bool disposed = false;
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The provider is disposed before the object is closed, so every connection point is
            // unadvised while the native object is still alive; the flag turns later calls into
            // no-ops. A constructor that threw leaves no provider, and nothing to close.
            if (!disposed)
            {
                if (m_eventProvider != null)
                    m_eventProvider.Dispose();
                m_eventProvider = null;
            
                _CloseObject();
            }
            disposed = true;
        }

        ~WrappedComObject()
        {
            Dispose(false);
        }

        #endregion

        internal object NativeObject
        {
            get { return m_obj; }
        }

        internal static void ReleaseComObject(object obj)
        {
            int cnt;
            do
            {
                // Marshal.ReleaseComObject returns the count left on the runtime callable wrapper,
                // so looping until 0 drops every reference. Afterwards no other managed holder of
                // the same wrapper can use it, and a non-COM object makes the call throw
                // ArgumentException.
                cnt = Marshal.ReleaseComObject(obj);
            } while (cnt > 0);
        }

        protected object InvokeMethod(string name, object[] args, ParameterModifier[] modifiers)
        {
            // UnwrapArray replaces wrappers in the caller's own array. With modifiers marking
            // by-ref parameters, InvokeMember writes output values back into that same array, so
            // callers read results from args after the call.
            args = UnwrapArray(args);
            return m_type.InvokeMember(name,
                                       BindingFlags.InvokeMethod,
                                       null,
                                       m_obj,
                                       args,
                                       modifiers,
                                       null,
                                       null
                                       );
        }

        protected object InvokeMethod(string name, object[] args)
        {
            args = UnwrapArray(args);
            return m_type.InvokeMember(name,
                                       BindingFlags.InvokeMethod,
                                       null,
                                       m_obj,
                                       args
                                       );
        }

        protected object InvokeMethod(string name)
        {
            return m_type.InvokeMember(name, 
                                       BindingFlags.InvokeMethod, 
                                       null, 
                                       m_obj, 
                                       null);
        }
        
        protected object GetProperty(string name)
        {
            return m_type.InvokeMember(name, 
                                       BindingFlags.GetProperty, 
                                       null, 
                                       m_obj, 
                                       null);
        }

        protected object GetProperty(string name, object[] args)
        {
            // The args are passed as index values, which lets derived classes read indexed
            // properties.
            args = UnwrapArray(args);
            return m_type.InvokeMember(name,
                                       BindingFlags.GetProperty,
                                       null,
                                       m_obj,
                                       args);
        }

        protected void SetProperty(string name, object value)
        {
            // A wrapper passed as the value is set on the COM object as its native object.
            value = Unwrap(value);
            m_type.InvokeMember(name,
                                BindingFlags.SetProperty,
                                null,
                                m_obj,
                                new object[] {value});
        }

        protected void AttachEventHandler(Type sinkType, string eventName, Delegate handler)
        {
            if (sinkType == null)
            {
                throw new ArgumentNullException("sinkType");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            if (eventName == null)
            {
                throw new ArgumentNullException("eventName");
            }

            // One sink per sink type serves every event name on it. A new sink is advised inside
            // AcceptSink before the handler is added, so if advising fails nothing is stored and
            // the exception propagates.
            EventSink sinkObject;
            lock (m_syncLocker)
            {
                sinkObject = m_eventProvider.GetSinkObject(sinkType);
                if (sinkObject == null)
                {
                    sinkObject = CreateSinkObject(this, sinkType);
                    m_eventProvider.AcceptSink(sinkObject);
                }
                sinkObject.AddHandler(eventName, handler);
            }
        }

        protected void DetachEventHandler(Type sinkType, string eventName, Delegate handler)
        {
            if (sinkType == null)
            {
                throw new ArgumentNullException("sinkType");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            if (eventName == null)
            {
                throw new ArgumentNullException("eventName");
            }

            EventSink sinkObject;
            lock (m_syncLocker)
            {
                // If no sink of that type exists, nothing was attached and the call returns
                // quietly. An event name never attached to the sink throws from RemoveHandler, and
                // a sink stays advised after its last handler is removed.
                sinkObject = m_eventProvider.GetSinkObject(sinkType);
                if (sinkObject != null)
                {
                    sinkObject.RemoveHandler(eventName, handler);
                }
            }
        }

        protected virtual object CreateObject(Type type)
        {
            // By default Activator.CreateInstance creates the instance, and for a type obtained
            // from a ProgID that is the COM object.
            return Activator.CreateInstance(type);
        }

        protected virtual EventSink CreateSinkObject(WrappedComObject owner, Type sinkType)
        {
            // The sink type needs a public constructor taking the owner. The result must be
            // exactly sinkType, because EventProvider keys sinks by their runtime type and
            // GetSinkObject looks them up by sinkType.
            return (EventSink) Activator.CreateInstance(sinkType, new object[] {owner});
        }

        protected virtual void CloseObject( object obj )
        {
            // The default drops every reference held by the runtime wrapper; overriding this
            // changes how the object is let go.
            ReleaseComObject( obj );
        }

        private object Unwrap( object obj )
        {
            WrappedComObject wrapper = obj as WrappedComObject;
            if (wrapper != null)
            {
                return wrapper.NativeObject;
            }
            return obj;
        }

        private object[] UnwrapArray(object[] objs)
        {
            // A null array stays null, so calls without arguments still pass null to InvokeMember.
            if (objs == null) return null;
            for (int i = 0; i < objs.Length; i++)
            {
                objs[i] = Unwrap(objs[i]); 
            }
            return objs;
        }

        private void _CreateObject(Type type)
        {
            m_type = type;
            m_obj = CreateObject(m_type);
        }

        private void _CloseObject()
        {
            if (m_obj != null)
            {
                // The finally clears the fields even when CloseObject throws; the exception still
                // reaches the caller.
                try
                {
                    CloseObject( m_obj );
                } 
                finally
                {
                    if (m_eventProvider != null)
                    {
                        m_eventProvider.Dispose();
                    }
                    m_obj = null;
                    m_type = null;
                }
            }
        }

        internal class EventProvider: IDisposable
        {
            private WrappedComObject m_owner;
            /// <summary>
            /// Keyed by each sink's concrete type, with one connection point per key.
            /// </summary>
            private Dictionary<Type, ConnectionPoint> m_sinks;

            bool disposed = false;

            public EventProvider(WrappedComObject owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("sender");
                }
                m_owner = owner;
                m_sinks = new Dictionary<Type, ConnectionPoint>(1);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    // Connection points are disposed only on an explicit Dispose, which unadvises
                    // each one and disposes its sink; the finalizer path touches nothing.
                    if (disposing)
                    {
                        foreach (ConnectionPoint sink in m_sinks.Values)
                        {
                            sink.Dispose();
                        }
                        m_sinks.Clear();
                        m_sinks = null;
                        m_owner = null;
                    }
                }
                disposed = true;
            }

            ~EventProvider()
            {
                Dispose(false);
            }

            public EventSink GetSinkObject(Type sinkType)
            {
                if (m_sinks.ContainsKey(sinkType))
                {
                    return m_sinks[sinkType].SinkObject;
                }
                return null; 
            }

            public void AcceptSink(EventSink sink)
            {
                ConnectionPoint newPoint = new ConnectionPoint(sink);
                // Constructing the ConnectionPoint already advises the sink. Dictionary.Add throws
                // ArgumentException if a sink of the same type is already present.
                m_sinks.Add(newPoint.SinkObjectType, newPoint);
            }
        }

        internal class ConnectionPoint: IDisposable
        {
            /// <summary>
            /// Zero means not advised: Advise sets the cookie and Unadvise resets it to zero.
            /// </summary>
            private int m_cookie;
            private IConnectionPoint m_connectionPoint;
            private EventSink m_sink;

            bool disposed = false;

            public ConnectionPoint(EventSink sink)
            {
                if (sink == null)
                {
                    throw new ArgumentNullException("sink");
                }
                m_sink = sink;
                // The native object must expose IConnectionPointContainer, and the sink's
                // InterfaceId selects the connection point to look up; the managed sink is then
                // advised on that point.
                IConnectionPointContainer container = m_sink.Owner.NativeObject as IConnectionPointContainer;
                if (container == null)
                {
                    throw new Exception("Com object is not supported events");
                }
                Guid id = sink.InterfaceId;
                container.FindConnectionPoint(ref id, out m_connectionPoint);
                Advise();
            }
            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    // The sink is disposed only on the explicit path, but Unadvise runs on both
                    // paths because the connection on the COM side exists however disposal
                    // started.
                    if (disposing)
                    {
                        //Release managed resources here
                        m_sink.Dispose();
                        m_sink = null;
                    }
                    //Release unmanaged resources here
                    Unadvise();
                    m_connectionPoint = null;
                }
                disposed = true;
            }

            ~ConnectionPoint()
            {
                Dispose(false);
            }

            #endregion

            public EventSink SinkObject
            {
                get { return m_sink; }
            }

            public Type SinkObjectType
            {
                // The sink's runtime type, used as its key in EventProvider.
                get { return SinkObject.GetType(); }
            }

            private void Advise()
            {
                if (m_cookie != 0)
                {
                    throw new InvalidOperationException("Already Initialized");
                }
                m_connectionPoint.Advise(m_sink, out m_cookie);
            }

            private void Unadvise()
            {
                // Any failure from Unadvise is swallowed and the cookie is still reset, so
                // disposal carries on and a second call does nothing.
                if (m_connectionPoint != null && m_cookie != 0)
                {
                    try
                    {
                        m_connectionPoint.Unadvise(m_cookie);
                    }
                    catch (Exception)
                    {
                        //.NET Does not handle this case =(
                    }
                    m_cookie = 0;
                }
            }

        }

        /// <summary>
        /// Event handler. All sinks must derive from this class.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        public abstract class EventSink: MarshalByRefObject, IDisposable
        {
            private WrappedComObject m_owner;
            private EventHandlerList m_handlers;
            private Guid m_interfaceID;
            /// <summary>
            /// Maps each event name, case-sensitively, to a unique key object, because
            /// EventHandlerList stores delegates by key identity.
            /// </summary>
            private Dictionary<string, Object> m_handlerKeys;

            bool disposed = false;

            #region Контструкторы

            protected EventSink(WrappedComObject owner, Guid id)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }
                m_owner = owner;
                m_interfaceID = id;
                m_handlers = new EventHandlerList();
                m_handlerKeys = new Dictionary<string,object>();
            }

            /// <summary>
            /// new Guid throws FormatException when id is not a valid GUID string.
            /// </summary>
            protected EventSink(WrappedComObject owner, string id):
                this(owner, new Guid(id))
            {
            }

            #endregion

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        m_handlers.Dispose();
                    }
                }
                disposed = true;
            }

            ~EventSink()
            {
                Dispose(false);
            }

            #region Implementation

            public Guid InterfaceId
            {
                get { return m_interfaceID; }
            }

            public WrappedComObject Owner
            {
                get { return m_owner; }
            }

            /// <summary>
            /// Infinite lease
            /// </summary>
            /// <returns></returns>
            public override object InitializeLifetimeService()
            {
                return null;
            }

            internal void AddHandler(string eventName, Delegate handler)
            {
                Object obj;
                // The key is created with the first handler for a name and kept afterwards.
                // EventHandlerList combines delegates, so handlers run in the order added and a
                // handler added twice runs twice.
                if (!m_handlerKeys.TryGetValue(eventName, out obj))
                {
                    obj = new Object();
                    m_handlerKeys.Add(eventName, obj);
                }
                m_handlers.AddHandler(obj, handler);
            }

            internal void RemoveHandler(string eventName, Delegate handler)
            {
                Object obj;
                if (!m_handlerKeys.TryGetValue(eventName, out obj))
                {
                    // Only names never attached throw; removing a handler that is not in the list
                    // changes nothing.
                    throw new Exception("Failed to detach event handler from '" + eventName + "'");
                }
                m_handlers.RemoveHandler(obj, handler);
            }

            protected void RaiseEvent(string eventName, EventArgs args)
            {
                // Owner and args become a two-element params array, so handlers raised through
                // this overload and the next must take a sender and an EventArgs-compatible
                // parameter.
                RaiseEvent(eventName, Owner, args);
            }

            protected void RaiseEvent(string eventName)
            {
                RaiseEvent(eventName, Owner, EventArgs.Empty);
            }

            protected void RaiseEvent(string eventName, params object[] args)
            {
                if (eventName == null)
                {
                    throw new ArgumentNullException("eventName");
                }

                object key;
                Delegate handler = null;
                // The owner's lock keeps an attach or detach on another thread out while the
                // handler is read; the handler itself runs outside it.
                lock (m_owner.m_syncLocker)
                {
                    if (m_handlerKeys.TryGetValue(eventName, out key))
                        handler = m_handlers[key];
                }
                // After the last handler of a name is removed the key remains, but the list
                // returns null, so nothing is invoked. DynamicInvoke throws if args do not
                // match the handler's parameters and wraps handler exceptions in
                // TargetInvocationException.
                if (handler != null)
                {
                    handler.DynamicInvoke(args);
                }
            }

            #endregion
        }
    }
}
