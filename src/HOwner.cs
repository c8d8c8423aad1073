/*
 * Holds an open claim file for one device and owner and releases it on Dispose. Write claims
 * append an end line on release and keep the file no larger than MAXSIZE bytes. HasAuthorityFor
 * compares a requested access type against the held one.
 */
using System;
using System.IO;
using System.Text;

namespace Valritix.Auto
{
    public class HOwner : IDisposable
    {
        public string DeviceName { get; }
        public string OwnerName { get; }

        private const int MAXSIZE = 5000000;
        internal FileStream DeviceFile;

        private bool disposed = false;
        internal HOwner(string deviceName, string ownerName, FileStream file, ControllerAccessType accessType)
        {
            OwnerName = ownerName;
            DeviceName = deviceName;
            AccessType = accessType;
            DeviceFile = file;
        }

        private void SendBack()
        {
            // A second Dispose does nothing once the file has been closed.
            if (disposed) return;
            if (DeviceFile != null)
            {
                if (AccessType == ControllerAccessType.Write)
                {
                    var str = "end using" + Environment.NewLine;
                    byte[] buffer = Encoding.UTF8.GetBytes(str);
                    DeviceFile.Seek(0, SeekOrigin.End);
                    DeviceFile.Write(buffer, 0, buffer.Length);
                    DeviceFile.Flush();
                    // Keeps only the newest MAXSIZE bytes: for a 5,000,020-byte file it reads from
                    // offset 20 to the end, writes those bytes at offset 0 and truncates, dropping
                    // the first 20 bytes.
                    if (DeviceFile.Length > MAXSIZE)
                    {
                        byte[] tail = new byte[MAXSIZE];
                        DeviceFile.Seek(DeviceFile.Length - MAXSIZE, SeekOrigin.Begin);
                        int read = 0;
                        int count;
                        while (read < MAXSIZE && (count = DeviceFile.Read(tail, read, MAXSIZE - read)) > 0)
                            read += count;
                        DeviceFile.Seek(0, SeekOrigin.Begin);
                        DeviceFile.Write(tail, 0, read);
                        DeviceFile.SetLength(read);
                    }
                }
                DeviceFile.Close();
                disposed = true;
            }
        }

        public ControllerAccessType AccessType { get; }

        public bool HasAuthorityFor(ControllerAccessType type)
        {
            // Compares enum values, so authority covers every type whose value is not above the
            // held one.
            return type <= AccessType;
        }

        public void Dispose()
        {
            SendBack();
        }
    }
}
