using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Forms;

using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic
{
    /// <summary>
    /// A thread-safe dictionary of shared settings that also tells subscribed listeners about each
    /// write made through its indexer. Listeners that are controls get the call on their UI thread.
    /// </summary>
    public class StepContext<K, V>: ConcurrentDictionary<K, V>
    {
        private readonly List<IContextListener> Observers = new List<IContextListener>();
        private readonly object _observersLock = new object();

        private const int MaxAttempts = 20;
        private const int MillisecondsBetweenAttempts = 100;

        // HELPER METHODS ------------------------------------------------------------------------//
        // this function checks if the control is ready to invoke a method
        // it checks if the control has been disposed and then if the control
        // has been initialized, it is safe to invoke the required method on the control
        private bool CheckControlHandle(Control control)
        {
            // A disposed control is skipped. A control whose handle is not created yet cannot take
            // BeginInvoke, so it is also skipped and misses this notification.
            if (control.IsDisposed) return false;
            return control.IsHandleCreated;
        }

        // event registration method to allow for listening for updates
        // from this object
        public void Subscribe(IContextListener sub)
        {
            lock (_observersLock)
            {
                // Subscribing the same listener twice is ignored, so each listener gets one
                // callback per change.
                if (!Observers.Contains(sub))
                    Observers.Add(sub);
            }
        }

        // un-registration from observing this model
        public void Unsubscribe(IContextListener sub)
        {
            lock (_observersLock)
            {
                Observers.Remove(sub);
            }
        }
        // OVERRIDES ---------------------------------------------------------------------------------------//
        // the model may have more things than just a getter
        // the following overrides for accessing the backing store,
        // will notify all observing controls, that a property has
        // been changed
        public new V this[K key]
        {
            get
            {
                V value;
                // A missing key returns default(V), which is null for strings, instead of throwing
                // like the base indexer.
                TryGetValue(key, out value);
                return value;
            }

            set
            {
                // This indexer only hides the base one. Only writes made through it notify;
                // TryAdd, AddOrUpdate or a ConcurrentDictionary-typed reference store silently.
                base[key] = value;
                NotifyAll(key, value);
            }
        }

        public string GetStackContext(string key)
        {
            return StepManager.SearchContext(key);
        }

        // METHODS ----------------------------------------------------------------------------------------//
        // this method will notify all observing controls of
        // property name value pair that has been changed
        // for controls that require an invoke it will do so
        // asynchronously meaning it will not wait for the handlers
        // to successfully execute
        private void NotifyAll(K key, V value)
        {
            IContextListener[] observerSnapshot;
            lock (_observersLock)
            {
                // Copying under the lock lets a listener subscribe or unsubscribe from inside its
                // callback, and keeps the lock out of the callbacks.
                observerSnapshot = Observers.ToArray();
            }
            foreach (var sub in observerSnapshot)
            {
                // The value is already stored at this point, so a null value is kept even though
                // the ToString call here throws.
                var contextChange = new ContextChangedEventArgs(key.ToString(), value.ToString());

                if (sub is Control control)
                {
                    if (!CheckControlHandle(control)) continue;
                    // Off the UI thread the callback is queued and this method returns without
                    // waiting. On the UI thread it runs inline before the next listener.
                    if (control.InvokeRequired)
                        control.BeginInvoke(new System.Action(() => sub.OnContextChanged(this, contextChange)));
                    else
                        sub.OnContextChanged(this, contextChange);
                }
                else
                    sub.OnContextChanged(this, contextChange);
            }
        }
        /// <summary>
        /// Asks every listener to switch to the named step, with the same handle checks and thread
        /// rules as NotifyAll.
        /// </summary>
        public void ChangeStep(string stepType)
        {
            IContextListener[] observerSnapshot;
            lock (_observersLock)
            {
                observerSnapshot = Observers.ToArray();
            }
            foreach (var sub in observerSnapshot)
            {
                var eventArgs = new ChangeStepEventArgs(stepType);

                if (sub is Control control)
                {
                    if (!CheckControlHandle(control)) continue;
                    if (control.InvokeRequired)
                        control.BeginInvoke(new System.Action(() => sub.OnChangeStep(this, eventArgs)));
                    else
                        sub.OnChangeStep(this, eventArgs);
                }
                else
                    sub.OnChangeStep(this, eventArgs);
            }
        }
        /// <summary>
        /// Tells every listener the installer is closing, with the same delivery rules as
        /// NotifyAll.
        /// </summary>
        public void Close()
        {
            IContextListener[] observerSnapshot;
            lock (_observersLock)
            {
                observerSnapshot = Observers.ToArray();
            }
            foreach (var sub in observerSnapshot)
            {
                if (sub is Control control)
                {
                    if (!CheckControlHandle(control)) continue;
                    if (control.InvokeRequired)
                        control.BeginInvoke(new System.Action(() => sub.OnClose(this, new EventArgs())));
                    else
                        sub.OnClose(this, new EventArgs());
                }
                else
                    sub.OnClose(this, new EventArgs());
            }
        }
        // END METHODS ------------------------------------------------------------------------//
    }
}
