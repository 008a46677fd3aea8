using System;
using System.Collections.Generic;

namespace CommonLib.Control
{
    // a search on a camera: the month of the calendar, the day of time records and overlap tracks
    public class SearchTime : BaseObj
    {
        public uint m_nUID;
        public int m_nYear;
        public int m_nMonth;
        public int m_nDay;
        public byte[] m_aCalendar = new byte[31];
        public List<TimeRecord> m_lstRecord = new List<TimeRecord>();
        public List<int> m_lstTrack = new List<int>();
    }

    public class TimeRecord : BaseObj
    {
        public int m_nTrackID;
        public DateTime m_tStart;
        public DateTime m_tEnd;
    }

    public class VideoInfo : BaseObj
    {
        public string m_strCodec;
        public int m_nWidth;
        public int m_nHeight;
        public int m_nFrameRate;
    }

    public class IVRule : BaseObj
    {
        public int m_nIndex;
        public string m_strName;
        public bool m_bEnable;
    }
}
