/*
 * Defines the contract between a host and a manager. The host fills an IManInput with its manager
 * type and three callbacks for answers, events and media. A sink's AcceptInput copies those
 * callbacks into itself and writes itself back into Input.Sink, which becomes the host's way to
 * send requests. A BaseMan keeps its sinks in a locked list. When an answer comes back, BaseMan
 * pops the requestor from the request, finds the newest sink of that manager type and calls its
 * response callback.
 */
using System;
using System.Collections.Generic;

namespace CommonLib.IManager
{
    /// <summary>
    /// Each handler returns an int result to the manager that calls it; the host in the examples
    /// returns 0 after queueing.
    /// </summary>
    public delegate int OnResponseHandler(RequestObj ResObj);
    public delegate int OnEventHandler(EventObj EvtObj);
    public delegate int OnMediaHandler(MediaObj MedObj);

    // What a host hands a manager: who it is and where answers, events and frames go.
    // The manager hands back the sink that takes the host's requests.
    public class IManInput
    {
        public MAN_TYPE ManType;
        public OnResponseHandler OnResponse;
        public OnEventHandler OnEvent;
        public OnMediaHandler OnMedia;
        /// <summary>
        /// Left for AcceptInput to fill; requests are sent through it afterwards.
        /// </summary>
        public IManInputSink Sink;
    }

    public abstract class IManInputSink
    {
        /// <summary>
        /// The manager type this sink serves; GetInputSink looks sinks up by this field.
        /// </summary>
        public MAN_TYPE m_nManType;
        public MAN_TYPE m_nDestManType;
        public BaseMan m_BaseMan;
        public OnResponseHandler OnResponse;
        public OnEventHandler OnEvent;
        public OnMediaHandler OnMedia;

        /// <summary>
        /// Takes a request from the host that accepted this sink.
        /// </summary>
        public abstract int Request(RequestObj ReqObj);

        /// <summary>
        /// The callbacks are copied before Input.Sink is set, so the host never holds a sink that
        /// lacks its callbacks; it always returns 0.
        /// </summary>
        public int AcceptInput(IManInput Input)
        {
            OnResponse = Input.OnResponse;
            OnEvent = Input.OnEvent;
            OnMedia = Input.OnMedia;
            Input.Sink = this;
            return 0;
        }
    }

    public abstract class BaseMan : IDisposable
    {
        public MAN_TYPE m_nManType;
        public SERVICE_STATUS m_nStatus;
        /// <summary>
        /// Locked on itself by AddInputSink and GetInputSink, so sinks can be added while answers
        /// are being routed.
        /// </summary>
        protected List<IManInputSink> m_lstInputSink = new List<IManInputSink>();

        public abstract int Request(RequestObj ReqObj);
        public abstract int AcceptInput(IManInput Input);
        public abstract int StartService();
        public abstract int PauseService();
        public abstract int ContinueService();
        public abstract int StopService();

        public void AddInputSink(IManInputSink Sink)
        {
            lock (m_lstInputSink)
            {
                m_lstInputSink.Add(Sink);
            }
        }

        public IManInputSink GetInputSink(MAN_TYPE nManType)
        {
            lock (m_lstInputSink)
            {
                // FindLast makes the most recently added sink of a type win when several share it;
                // the result is null when none matches.
                return m_lstInputSink.FindLast(pSink => pSink.m_nManType == nManType);
            }
        }

        // answers the requestor on top of the request's stack, on the caller's thread
        public int OnResponse(RequestObj ResObj)
        {
            MAN_TYPE nManType = MAN_TYPE.UNDEFINED;
            uint nSeqID = 0;
            // A negative result from PopRequestor means no requestor could be taken, and the
            // answer is dropped with result 1.
            if (ResObj.PopRequestor(ref nManType, ref nSeqID) < 0)
            {
                return 1;
            }
            IManInputSink pSink = GetInputSink(nManType);
            // With no sink of that type, or a sink without a response callback, the answer is
            // dropped and 1311 is returned.
            if (pSink == null || pSink.OnResponse == null)
            {
                return 1311;
            }
            // The caller's thread runs the host's callback, and the callback's result is returned
            // as is.
            return pSink.OnResponse(ResObj);
        }

        /// <summary>
        /// Empty here; a subclass overrides it to release what it holds.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the cleanup, so any finalizer is not queued.
            GC.SuppressFinalize(this);
        }
    }
}
