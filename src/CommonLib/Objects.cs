/*
 * Defines the common root BaseObj and the request, event and media envelopes built on it.
 * RequestObj also keeps a stack of requestors, so a reply can be routed back through each hop in
 * reverse order.
 */
using System.Collections.Generic;

namespace CommonLib
{
    public class BaseObj
    {
    }

    public class RequestObj : BaseObj
    {
        public REQ_TYPE m_nCommand;
        public SUB_REQ_TYPE m_nSubCommand;
        public uint m_nSeqID;
        public int m_nParam;
        public long m_lSessionID;
        public RES_CODE m_nResCode;
        public List<BaseObj> m_lstData = new List<BaseObj>();
        // who asked, last one on top: the answer goes back down the stack
        private List<KeyValuePair<MAN_TYPE, uint>> m_lstRequestor = new List<KeyValuePair<MAN_TYPE, uint>>();

        public void PushRequestor(MAN_TYPE nManType, uint nSeqID)
        {
            m_lstRequestor.Add(new KeyValuePair<MAN_TYPE, uint>(nManType, nSeqID));
        }

        /// <summary>
        /// Returns -1 and leaves both ref arguments unchanged when the stack is empty; otherwise it
        /// returns 0 after removing the top. After pushing (A,5) then (B,9), pops yield (B,9), then
        /// (A,5), then -1.
        /// </summary>
        public int PopRequestor(ref MAN_TYPE nManType, ref uint nSeqID)
        {
            if (m_lstRequestor.Count == 0)
            {
                return -1;
            }
            nManType = m_lstRequestor[m_lstRequestor.Count - 1].Key;
            nSeqID = m_lstRequestor[m_lstRequestor.Count - 1].Value;
            m_lstRequestor.RemoveAt(m_lstRequestor.Count - 1);
            return 0;
        }

        public MAN_TYPE PeekLastManType()
        {
            // Reads the top without removing it, and an empty stack yields MAN_TYPE.UNDEFINED
            // rather than throwing.
            return (m_lstRequestor.Count == 0) ? MAN_TYPE.UNDEFINED : m_lstRequestor[m_lstRequestor.Count - 1].Key;
        }

        public RequestObj Copy()
        {
            RequestObj pCopy = (RequestObj)MemberwiseClone();
            // New lists keep adds and pops on the copy from touching the original's lists, but the
            // BaseObj items in m_lstData stay shared between both.
            pCopy.m_lstData = new List<BaseObj>(m_lstData);
            pCopy.m_lstRequestor = new List<KeyValuePair<MAN_TYPE, uint>>(m_lstRequestor);
            return pCopy;
        }
    }

    public class EventObj : BaseObj
    {
        public EVENT_TYPE m_nCommand;
        public uint m_nUID;
        public int m_nParam;
        public List<BaseObj> m_lstData = new List<BaseObj>();
    }

    public class MediaObj : BaseObj
    {
        public uint m_nUID;
        public uint m_nMediaID;
        public MEDIA_TYPE m_nMediaType;
        public ushort m_nFrameType;
        public ushort m_nSequence;
        public uint m_nRecTimeHigh;
        public uint m_nRecTimeLow;
        public byte[] m_btData;
    }
}
