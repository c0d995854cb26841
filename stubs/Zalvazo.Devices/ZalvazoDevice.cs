// Stand-in for the HID link to the Zalvazo mouse, which is not on these machines.
// It is not a HID driver: a device answers at any non-empty link name, keeps the feature
// reports that it took, in order, and gives back the last one taken with a report id.
using System;
using System.Collections.Generic;

namespace Zalvazo.Devices
{
    /// <summary>
    /// The feature report link to a Zalvazo device.
    /// </summary>
    public class ZalvazoDevice
    {
        /// <summary>
        /// The error set when the link names no device.
        /// </summary>
        private const int ErrorDeviceNotConnected = 0x48F;
        /// <summary>
        /// The error set for a report with no report id.
        /// </summary>
        private const int ErrorInvalidParameter = 0x57;

        private List<byte[]> m_reports = new List<byte[]>();
        private string m_linkName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="linkName">The device link; empty or null names no device.</param>
        public ZalvazoDevice(string linkName)
        {
            m_linkName = linkName;
        }

        /// <summary>
        /// The error of the last call that failed, 0 when none has.
        /// </summary>
        public int LastError { get; private set; }

        /// <summary>
        /// The feature reports that the device took, in order.
        /// </summary>
        public byte[][] Reports
        {
            get
            {
                lock (m_reports)
                {
                    return m_reports.ToArray();
                }
            }
        }

        /// <summary>
        /// Sends a feature report. Returns 0 when the device took it.
        /// </summary>
        public virtual int SetFeature(byte[] buffer)
        {
            return SetFeature(buffer, 0);
        }

        /// <summary>
        /// Sends a feature report, waiting at most timeout milliseconds (0: no limit).
        /// Returns 0 when the device took it, else the error.
        /// </summary>
        public int SetFeature(byte[] buffer, int timeout)
        {
            if (string.IsNullOrEmpty(m_linkName))
                return Fail(ErrorDeviceNotConnected);
            if (buffer == null || buffer.Length == 0)
                return Fail(ErrorInvalidParameter);

            lock (m_reports)
            {
                m_reports.Add((byte[])buffer.Clone());
            }
            return 0;
        }

        /// <summary>
        /// Reads the feature report with the report id, null when there is none.
        /// </summary>
        public virtual byte[] GetFeature(byte featureId)
        {
            return GetFeature(featureId, 0);
        }

        /// <summary>
        /// Reads the feature report with the report id, waiting at most timeout milliseconds (0: no limit).
        /// Returns null when there is none.
        /// </summary>
        public byte[] GetFeature(byte featureId, int timeout)
        {
            if (string.IsNullOrEmpty(m_linkName))
            {
                Fail(ErrorDeviceNotConnected);
                return null;
            }

            lock (m_reports)
            {
                byte[] report = m_reports.FindLast(r => r[0] == featureId);
                return report == null ? null : (byte[])report.Clone();
            }
        }

        private int Fail(int error)
        {
            LastError = error;
            return error;
        }
    }
}
