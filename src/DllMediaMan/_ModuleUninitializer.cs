/*
 * Keeps one process-wide stack of EventHandler callbacks and runs them when the current AppDomain
 * unloads or the process exits. The static constructor builds the single instance, and its private
 * constructor subscribes one method to both of those events. AddHandler pushes handlers under a
 * shared static lock, and the unload method takes the same lock before it iterates, so a
 * registration and the run cannot interleave. Stack enumeration goes from top to bottom, so the
 * most recently added handler runs first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace DllMediaMan
{
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }


        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }

    internal class ModuleUninitializer : Stack
    {

        [System.Security.SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // Monitor.Enter with a ref flag records whether the lock was really taken, so the
                // finally block releases only a lock this thread holds.
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler for constrained execution before it is stored, so it is
                // ready when the unload run calls it.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }

            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
         }
        private static object @lock = new object();

        [System.Security.SecurityCritical]
        static ModuleUninitializer()
        {
            _ModuleUninitializer = new ModuleUninitializer();
        }

        internal static ModuleUninitializer _ModuleUninitializer;

        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler h = SingletonDomainUnload;
            System.AppDomain.CurrentDomain.DomainUnload += h;
            System.AppDomain.CurrentDomain.ProcessExit += h;
        }
        [System.Security.SecurityCritical]
        [PrePrepareMethod]
        void SingletonDomainUnload(object source, EventArgs arguments)
        {
            // We use a lock to wait for all unload handlers to finish.
            bool locked = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref locked);
                // If a handler throws, the loop stops and later handlers are skipped, but the
                // finally block still releases the lock.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (locked)
                    Monitor.Exit(@lock);
            }



        }
    }
    
}
