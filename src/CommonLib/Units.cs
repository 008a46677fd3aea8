/*
 * Unit types for a device tree: a base Unit with id, parent id, name, status and a 10-byte OID,
 * plus device, camera, video and alarm kinds built on it. Each kind has a Copy that clones it by
 * MemberwiseClone.
 */
namespace CommonLib.Units
{
    public class Unit : BaseObj
    {
        public uint m_nUID;
        public uint m_nParentPID;
        public string m_strName;
        public int m_nStatus;
        public byte[] m_byteOID = new byte[10];
    }

    public class Device : Unit
    {
        public string m_strIPAddress;
        public int m_nPort;
        public string m_strUserID;
        public string m_strPassword;
        public string m_strModelType;

        public Device Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the m_byteOID array and writing its
            // bytes changes the original too. The string fields need no deep copy because strings
            // are immutable.
            return (Device)MemberwiseClone();
        }
    }

    public class Camera : Unit
    {
        public VIDEO_SOURCE m_LiveVideoSource;
        public uint m_nLiveVideoSourceUID;
        public VIDEO_SOURCE m_LiveVideoSource2;
        public uint m_nLiveVideoSource2UID;
        public uint m_nRecordVideoSourceUID;
        public VIDEO_SOURCE m_MobileVideoSource;
        public uint m_nMobileVideoSourceUID;
        public int m_bCovert;
        public int m_bVideoOn = 1;
        public int m_bAudioOn = 1;

        public Camera Copy()
        {
            return (Camera)MemberwiseClone();
        }
    }

    public class Video : Unit
    {
        public Video Copy()
        {
            return (Video)MemberwiseClone();
        }
    }

    public class AlarmIn : Unit
    {
        public AlarmIn Copy()
        {
            return (AlarmIn)MemberwiseClone();
        }
    }

    public class AlarmOut : Unit
    {
        public int m_nEventStatus;

        public AlarmOut Copy()
        {
            return (AlarmOut)MemberwiseClone();
        }
    }

    public static class UnitUtil
    {
        public static bool IsIPCam(Device pDevice)
        {
            // The match is exact and case-sensitive. A null model type gives false, while a null
            // pDevice throws NullReferenceException.
            return pDevice.m_strModelType == "IPCAM";
        }
    }
}
