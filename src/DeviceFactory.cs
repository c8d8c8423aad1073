/*
 * Claims a device through a text file named after it in the user's application data folder, then
 * wraps the controller in a proxy that holds the claim. CreateDevice names the device by the
 * instance's full type name and the owner by the owner object's full type name, and hands both to
 * GetHOwner. An IOException while opening becomes a null claim, and CreateDevice then returns
 * default(T) instead of a proxy.
 */
using System;
using System.IO;
using System.Text;

namespace Valritix.Auto
{
    public class DeviceFactory
    {

        public static T CreateDevice<T>(T instance, object ownerObj, ControllerAccessType AccessType) where T : IDeviceController
        {
            HOwner hOwner = GetOwner(instance.GetType().FullName, ownerObj, AccessType);
            if (hOwner == null)
                return default(T);
            return DynamicProxy<T>.Create(instance, hOwner);
        }

        internal static HOwner GetHOwner(string deviceName, string ownerName, ControllerAccessType accessType)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                throw new ArgumentException("message", nameof(deviceName));
            }

            var desPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), deviceName + ".txt");
            try
            {
                FileAccess fileAccess = FileAccess.ReadWrite;
                // Only Read gets a read-only handle; Write and any other access type open the file
                // for reading and writing.
                if (accessType == ControllerAccessType.Read) fileAccess = FileAccess.Read;
                // Write shares the file for reading only, so other handles that ask for write
                // access are refused while it is open; every other type shares for both reading
                // and writing.
                FileStream fileStream = accessType == ControllerAccessType.Write ?
                        System.IO.File.Open(desPath, FileMode.OpenOrCreate, fileAccess, FileShare.Read)
                        : System.IO.File.Open(desPath, FileMode.OpenOrCreate, fileAccess, FileShare.ReadWrite);
                if (accessType == ControllerAccessType.Write)
                {
                    var str = "begin using:" + ownerName + Environment.NewLine;
                    byte[] buffer = Encoding.UTF8.GetBytes(str);
                    fileStream.Seek(0, SeekOrigin.End);
                    fileStream.Write(buffer, 0, buffer.Length);
                    fileStream.Flush();
                }
                return new HOwner(deviceName, ownerName, fileStream, accessType);
            }
            catch (IOException) //if device is occupied
            {
                return null;
            }
        }

        internal static HOwner GetOwner(string deviceName, object owner, ControllerAccessType accessType)
        {
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }
            // The owner is named by its runtime type, so two instances of one class count as the
            // same owner.
            return GetHOwner(deviceName, owner.GetType().FullName, accessType);
        }

    }
}
