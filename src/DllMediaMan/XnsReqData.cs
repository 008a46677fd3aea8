/*
 * Holds one request: its sequence ID, command code and request object, plus the
 * Win32API.GetTickCount value taken at construction.
 */
using CommonUtil;
using CommonLib;

namespace DllMediaMan
{
    public class XnsReqData
    {
        public uint m_nSeqID;
        public uint m_nXnsCmd;
        public RequestObj m_ReqObj;
        public uint m_tRegTime;

        public XnsReqData()
        {
            m_nSeqID = 0;
            m_tRegTime = Win32API.GetTickCount();
        }
    }
}
