/*
 * Input sink that marks itself as the system manager addressed to RSMAN, and passes every request
 * unchanged to the BaseMan given to its constructor, returning that call's result.
 */
using CommonLib;
using CommonLib.IManager;
using CommonUtil;

namespace DllMediaMan
{
    class ISystemInputSink : IManInputSink
    {
        public ISystemInputSink(BaseMan baseMan)
        {
            m_nManType = MAN_TYPE.SYSTEM;
            m_nDestManType = MAN_TYPE.RSMAN;
            m_BaseMan = baseMan;
        }

        override public int Request(RequestObj ReqObj)
        {
            return m_BaseMan.Request(ReqObj);
        }

    }
}
