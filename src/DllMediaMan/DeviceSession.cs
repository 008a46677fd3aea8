/*
 * Holds the units of one device session (device, camera, video, alarm in and alarm out) and finds,
 * adds, replaces and deletes them by 10-byte OID or by UID. OIDs are read from m_byteOID after an
 * exact-type check and compared with DeviceCenter.CompareOID. A unit of any other type, including
 * a subclass, has no OID, so UpdateObject and DeleteObject never match it. AddObject tries
 * UpdateObject first, so an OID already in the list is replaced in place. Each list access locks
 * m_lstUnit, and that lock is reentrant, so methods that call one another inside it do not
 * deadlock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CommonLib.Units;
using CommonLib;

namespace DllMediaMan
{
    internal class DeviceSession : IDisposable
    {
        /// <summary>
        /// UID of the session's own unit. IsIpcam falls back to the unit with this UID when a
        /// recorder entry's OID is not in the list.
        /// </summary>
        public uint m_nUID;
        public byte[] m_aOID;
        /// <summary>
        /// Units in insertion order, and lookups return the first match. The same list object is
        /// the lock for every method here and for nStatus.
        /// </summary>
        public List<Unit> m_lstUnit;

        public DeviceSession()
        {
            m_nUID = 0;
            // 10 bytes, the same OID length that UpdateObjects and IsIpcam copy out of each
            // unmanaged entry.
            m_aOID = new byte[10];
            m_lstUnit = new List<Unit>();
        }

        void ReleaseMembers()
        {
            m_aOID = null;
            m_lstUnit = null;
        }

        #region Unit
        /// <summary>
        /// Stores the result of Copy() for the five known types, or the same instance for any other
        /// type. A unit of another type has no OID, so each call appends it again, and adding it
        /// twice lists it twice.
        /// </summary>
        public void AddObject(Unit unit)
        {
            lock (m_lstUnit)
            {
                // 0 means UpdateObject found the OID and already put a copy in that slot.
                if (UpdateObject(unit) == 0)
                {
                    return;
                }

                if (unit.GetType() == typeof(Device))
                {
                    m_lstUnit.Add(((Device)unit).Copy());
                }
                else if (unit.GetType() == typeof(Camera))
                {
                    m_lstUnit.Add(((Camera)unit).Copy());
                }
                else if (unit.GetType() == typeof(Video))
                {
                    m_lstUnit.Add(((Video)unit).Copy());
                }
                else if (unit.GetType() == typeof(AlarmIn))
                {
                    m_lstUnit.Add(((AlarmIn)unit).Copy());
                }
                else if (unit.GetType() == typeof(AlarmOut))
                {
                    m_lstUnit.Add(((AlarmOut)unit).Copy());
                }
                else
                {
                    m_lstUnit.Add(unit);
                }
            }
        }

        /// <summary>
        /// Returns the stored instance rather than a copy, so callers that change it, as
        /// UpdateObjects does with the status, change the listed unit. Returns null when no OID
        /// matches, including when the list is empty.
        /// </summary>
        public Unit GetObject(byte[] btOID)
        {
            byte[] btSrcOID;

            lock (m_lstUnit)
            {
                foreach (Unit unit in m_lstUnit)
                {
                    if (unit.GetType() == typeof(Device))
                    {
                        btSrcOID = ((Device)unit).m_byteOID;
                    }
                    else if (unit.GetType() == typeof(Camera))
                    {
                        btSrcOID = ((Camera)unit).m_byteOID;
                    }
                    else if (unit.GetType() == typeof(Video))
                    {
                        btSrcOID = ((Video)unit).m_byteOID;
                    }
                    else if (unit.GetType() == typeof(AlarmIn))
                    {
                        btSrcOID = ((AlarmIn)unit).m_byteOID;
                    }
                    else if (unit.GetType() == typeof(AlarmOut))
                    {
                        btSrcOID = ((AlarmOut)unit).m_byteOID;
                    }
                    else
                    {
                        btSrcOID = null;
                    }

                    if (DeviceCenter.CompareOID(btOID, btSrcOID) == 0)
                    {
                        return unit;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the first unit whose m_nUID equals nUID, or null. Duplicate UIDs are not
        /// checked, so any later ones are unreachable here.
        /// </summary>
        public Unit GetObject(uint nUID)
        {
            lock (m_lstUnit)
            {
                foreach (Unit unit in m_lstUnit)
                {
                    if (unit.m_nUID == nUID)
                    {
                        return unit;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Removes the first listed unit whose OID matches the given unit's OID and returns 0, or
        /// returns -1. Only the OID is compared, so the passed instance need not be the listed one.
        /// </summary>
        public int DeleteObject(Unit unit)
        {
            byte[] btSrcOID;
            byte[] btOID;

            lock (m_lstUnit)
            {
                if (unit.GetType() == typeof(Device))
                {
                    btSrcOID = ((Device)unit).m_byteOID;
                }
                else if (unit.GetType() == typeof(Camera))
                {
                    btSrcOID = ((Camera)unit).m_byteOID;
                }
                else if (unit.GetType() == typeof(Video))
                {
                    btSrcOID = ((Video)unit).m_byteOID;
                }
                else if (unit.GetType() == typeof(AlarmIn))
                {
                    btSrcOID = ((AlarmIn)unit).m_byteOID;
                }
                else if (unit.GetType() == typeof(AlarmOut))
                {
                    btSrcOID = ((AlarmOut)unit).m_byteOID;
                }
                else
                {
                    btSrcOID = null;
                }

                foreach (Unit tempUnit in m_lstUnit)
                {
                    if (tempUnit.GetType() == typeof(Device))
                    {
                        btOID = ((Device)tempUnit).m_byteOID;
                    }
                    else if (tempUnit.GetType() == typeof(Camera))
                    {
                        btOID = ((Camera)tempUnit).m_byteOID;
                    }
                    else if (tempUnit.GetType() == typeof(Video))
                    {
                        btOID = ((Video)tempUnit).m_byteOID;
                    }
                    else if (tempUnit.GetType() == typeof(AlarmIn))
                    {
                        btOID = ((AlarmIn)tempUnit).m_byteOID;
                    }
                    else if (tempUnit.GetType() == typeof(AlarmOut))
                    {
                        btOID = ((AlarmOut)tempUnit).m_byteOID;
                    }
                    else
                    {
                        btOID = null;
                    }

                    if ((null != btSrcOID) && (null != btOID))
                    {
                        if (DeviceCenter.CompareOID(btSrcOID, btOID) == 0)
                        {
                            // Removing inside the foreach works only because the method returns at
                            // once. Continuing the loop after Remove would make the enumerator
                            // throw InvalidOperationException.
                            m_lstUnit.Remove(tempUnit);
                            return 0;
                        }
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Puts a copy of the given unit in the slot of the first listed unit with the same OID and
        /// returns 0. It returns -1 when nothing matches, and AddObject takes that as the signal to
        /// append.
        /// </summary>
        public int UpdateObject(Unit unit)
        {
            byte[] btSrcOID;
            byte[] btOID;
            Unit unitNew;
            int i;

            lock (m_lstUnit)
            {
                if (unit.GetType() == typeof(Device))
                {
                    btSrcOID = ((Device)unit).m_byteOID;
                }
                else if (unit.GetType() == typeof(Camera))
                {
                    btSrcOID = ((Camera)unit).m_byteOID;
                }
                else if (unit.GetType() == typeof(Video))
                {
                    btSrcOID = ((Video)unit).m_byteOID;
                }
                else if (unit.GetType() == typeof(AlarmIn))
                {
                    btSrcOID = ((AlarmIn)unit).m_byteOID;
                }
                else if (unit.GetType() == typeof(AlarmOut))
                {
                    btSrcOID = ((AlarmOut)unit).m_byteOID;
                }
                else
                {
                    btSrcOID = null;
                }

                // i counts the foreach position so that the replacement goes back into the same
                // slot.
                i = 0;

                foreach (Unit tempUnit in m_lstUnit)
                {
                    if (tempUnit.GetType() == typeof(Device))
                    {
                        btOID = ((Device)tempUnit).m_byteOID;
                    }
                    else if (tempUnit.GetType() == typeof(Camera))
                    {
                        btOID = ((Camera)tempUnit).m_byteOID;
                    }
                    else if (tempUnit.GetType() == typeof(Video))
                    {
                        btOID = ((Video)tempUnit).m_byteOID;
                    }
                    else if (tempUnit.GetType() == typeof(AlarmIn))
                    {
                        btOID = ((AlarmIn)tempUnit).m_byteOID;
                    }
                    else if (tempUnit.GetType() == typeof(AlarmOut))
                    {
                        btOID = ((AlarmOut)tempUnit).m_byteOID;
                    }
                    else
                    {
                        btOID = null;
                    }

                    if ((null != btSrcOID) && (null != btOID))
                    {
                        if (DeviceCenter.CompareOID(btSrcOID, btOID) == 0)
                        {
                            if (unit.GetType() == typeof(Device))
                            {
                                unitNew = ((Device)unit).Copy();
                            }
                            else if (unit.GetType() == typeof(Camera))
                            {
                                unitNew = ((Camera)unit).Copy();
                            }
                            else if (unit.GetType() == typeof(Video))
                            {
                                unitNew = ((Video)unit).Copy();
                            }
                            else if (unit.GetType() == typeof(AlarmIn))
                            {
                                unitNew = ((AlarmIn)unit).Copy();
                            }
                            else if (unit.GetType() == typeof(AlarmOut))
                            {
                                unitNew = ((AlarmOut)unit).Copy();
                            }
                            else
                            {
                                unitNew = unit;
                            }

                            // RemoveAt followed by Insert keeps the list order, and returning
                            // right after means the enumerator never moves over the changed list.
                            m_lstUnit.RemoveAt(i);
                            m_lstUnit.Insert(i, unitNew);
                            return 0;
                        }
                    }

                    i++;
                }
            }

            return -1;
        }

        // the statuses the device reports in its object list
        public unsafe void UpdateObjects(xns_objects_tag* pXnsObjs)
        {
            // One buffer serves every entry; GetObject only compares it and does not keep it.
            byte[] btOID = new byte[10];
            // Held across the whole loop so that all statuses from one list are applied together.
            // GetObject re-enters the same lock.
            lock (m_lstUnit)
            {
                // Reads m_nCount entries from the unmanaged array; objs + j advances one struct at
                // a time. OIDs that are not in the list are skipped.
                for (int j = 0; j < pXnsObjs->m_nCount; j++)
                {
                    xns_object_tag* pXnsObj = pXnsObjs->objs + j;
                    Marshal.Copy((IntPtr)pXnsObj->oid, btOID, 0, 10);
                    Unit unit = GetObject(btOID);
                    if (null != unit)
                    {
                        unit.m_nStatus = pXnsObj->m_nStatus;
                    }
                }
            }
        }

        //MARSHAL IF
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public unsafe bool IsIpcam(xns_objects_tag* pXnsObjs)
        {
            // The answer comes from the first entry of a recorder type (DVR, NVR, XRN_410S, DVRIP
            // or NVRIP). Its unit is looked up by OID, or else the session's own unit by m_nUID,
            // and UnitUtil.IsIPCam decides. The result is false when the count is 0 or less, no
            // entry is a recorder, or no unit is found.
            Unit unit;
            Device deviceUnit;
            byte[] btOID = new byte[10];
            int i, j;
            xns_object_tag* pXnsObjTemp;

            j = 0;
            if (0 < pXnsObjs->m_nCount)
            {
                // Steps from objs by a fixed 816 bytes; i counts bytes and j counts entries.
                for (i = 0, j = 0; j < pXnsObjs->m_nCount; i += 816, j++)
                {
                    pXnsObjTemp = (xns_object_tag*)((byte*)pXnsObjs->objs + i);
                    Marshal.Copy((IntPtr)pXnsObjTemp->oid, btOID, 0, 10);
                    switch (pXnsObjTemp->type)
                    {
                        case (sbyte)xns_type_tag.XNS_TYPE_DVR:
                        case (sbyte)xns_type_tag.XNS_TYPE_NVR:
                        case (sbyte)xns_type_tag.XNS_TYPE_XRN_410S:
                        case (sbyte)xns_type_tag.XNS_TYPE_DVRIP:
                        case (sbyte)xns_type_tag.XNS_TYPE_NVRIP:
                            unit = GetObject(btOID);
                            if (null == unit)
                            {
                                unit = GetObject(m_nUID);

                                if (null == unit)
                                {
                                    return false;
                                }
                            }

                            // Throws InvalidCastException if the unit found is not a Device, so
                            // the fallback UID must name a Device unit.
                            deviceUnit = (Device)unit;
                            if (null != deviceUnit)
                            {
                                // Returns at the first recorder entry, so later entries are never
                                // examined.
                                return UnitUtil.IsIPCam(deviceUnit);
                            }

                            break;
                    }

                }
            }

            return false;
        }
        #endregion

        #region nStatus
        /// <summary>
        /// The getter returns the status of the first unit whose type is exactly Device, or 0 if
        /// there is none. The setter writes the value into every listed unit, whatever its type.
        /// </summary>
        public uint nStatus
        {
            get
            {
                lock (m_lstUnit)
                {
                    foreach (Unit unit in m_lstUnit)
                    {
                        if (unit.GetType() == typeof(Device))
                        {
                            return (uint)unit.m_nStatus;
                        }
                    }

                    return 0;
                }
            }
            set
            {
                lock (m_lstUnit)
                {
                    foreach (Unit unit in m_lstUnit)
                    {
                        // In an unchecked context, values above int.MaxValue become negative here,
                        // and the getter casts them back to the same uint.
                        unit.m_nStatus = (int)value;
                    }
                }
            }
        }
        #endregion

        // IDisposable
        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
        {
            // Dispose(false) does nothing because all the fields are managed. After disposing,
            // m_lstUnit is null, so each locking method and nStatus throws ArgumentNullException
            // from lock.
            if (disposing)
            {
                m_aOID = null;
                m_lstUnit = null;
            }
        }

        /// <summary>
        /// A second call only sets the fields to null again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
