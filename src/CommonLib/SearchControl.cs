namespace CommonLib.Control
{
    public class SearchTime : BaseObj
    {
        public byte[] m_aCalendar = new byte[31];
    }
}
