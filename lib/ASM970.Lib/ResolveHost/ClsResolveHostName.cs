/*
 * Turns a host name or address string into IPv4 address text, giving up after a time limit. The
 * caller's ipAddress is only assigned when the method returns true.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ASM970.Lib.ResolveHost
{
    /// <summary>
    /// ホスト名からIPv4アドレスを得る（待ち時間付き）
    /// </summary>
    public class ClsResolveHostName
    {
        /// <summary>
        /// 名前解決する。IPアドレスはそのまま返す
        /// </summary>
        /// <param name="hostName">ホスト名またはIPアドレス</param>
        /// <param name="timeout">待ち時間(ms)</param>
        /// <param name="ipAddress">IPv4アドレス</param>
        /// <returns>解決できたか（時間切れ・解決できない時はfalse）</returns>
        public bool ResolveHostName(string hostName, int timeout, ref string ipAddress)
        {
            IPAddress address;
            // A literal address, IPv6 included, is returned in IPAddress.ToString form without any
            // lookup.
            if (IPAddress.TryParse(hostName, out address))
            {
                ipAddress = address.ToString();
                return true;
            }
            try
            {
                Task<IPAddress[]> task = Dns.GetHostAddressesAsync(hostName);
                // Wait returns false once timeout ms have passed. The lookup keeps running in the
                // background and its result is ignored.
                if (!task.Wait(timeout))
                {
                    return false;
                }
                // Only the first IPv4 result is used. A name with only IPv6 addresses gives null
                // here and false below.
                address = task.Result.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (Exception)
            {
                // 空の名前・解決失敗
                return false;
            }
            if (address == null)
            {
                return false;
            }
            ipAddress = address.ToString();
            return true;
        }
    }
}
