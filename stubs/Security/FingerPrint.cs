// Stand-in for the Security.FingerPrint helper that DeviceID calls: a stable fingerprint of this machine,
// the MD5 of its name, processor count, OS version and network interfaces' physical addresses, as upper-case hex.
// Computed once; no WMI, so it works under Mono too.
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Security
{
    public static class FingerPrint
    {
        static string mValue;

        public static string Value()
        {
            if (mValue == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(Environment.MachineName).Append(Environment.ProcessorCount).Append(Environment.OSVersion);
                foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
                {
                    sb.Append(network.GetPhysicalAddress());
                }
                using (MD5 md5 = MD5.Create())
                {
                    mValue = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", "");
                }
            }
            return mValue;
        }
    }
}
