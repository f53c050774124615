/*
 * Exposes the machine fingerprint as a static device ID string by forwarding to
 * Security.FingerPrint.Value.
 */
using System.Windows.Controls;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.Management;
using Security;


namespace Ixvirex
{
    public class DeviceID
    {
        // return device ID
        public static string GetDeviceID()
        {
            return Security.FingerPrint.Value();
        }
    }
}
