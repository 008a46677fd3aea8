// PLACEHOLDER (issue of group D): replaced when that issue lands.
using CommonLib;

namespace DllMediaMan
{
    partial class MediaCenter
    {
        public MediaObj ConvVideoMediaObj(MediaHeader BMO) { return null; }
        public MediaObj ConvAudioMediaObj(MediaHeader BMO) { return null; }
        public MediaObj ConvMetaDataMediaObj(MediaHeader BMO) { return null; }
        public void OnTimer() { }
    }
}
