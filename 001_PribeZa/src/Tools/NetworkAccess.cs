/*
 * Lists the computers visible on the network, and the shares of one server, through Netapi32. Each
 * native record is copied into a managed value, and the buffer the API allocated is freed
 * afterwards. Both methods read the results of a single call. They return an empty collection when
 * that call reports any non-zero status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace PribeZa.Tools
{
    public class NetworkAccess
    {
        /// <summary>
        /// Network status codes counted up from the base value 2100.
        /// </summary>
        private enum NetError : uint
        {
            Success = 0,
            Base = 2100,
            UnknownDevDir = (Base + 16),
            DuplicateShare = (Base + 18),
            BufTooSmall = (Base + 23),
        }

        /// <summary>
        /// Sequential Unicode layout matching the three fields of a level-1 share record, so
        /// Marshal.PtrToStructure can read it straight from the NetShareEnum buffer. ToString shows
        /// the share name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ShareInfo
        {
            public string netname;
            public ShareType type;
            public string remark;

            public ShareInfo(string sharename, ShareType sharetype, string remark)
            {
                this.netname = sharename;
                this.type = sharetype;
                this.remark = remark;
            }
            public override string ToString()
            {
                return netname;
            }
        }
        public enum ShareType : uint
        {
            DiskTree = 0x00000000,
            PrinterQueue = 0x00000001,
            Device = 0x00000002,
            Ipc = 0x00000003,
            /// <summary>
            /// High bit that marks a special share; it is combined with one of the base types
            /// above.
            /// </summary>
            Special = 0x80000000,
        };
        /// <summary>
        /// Layout of a level-100 server record: the platform id, then a wide-string name.
        /// </summary>
        private struct ServerInfo
        {
            internal int platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string name;
        }

        [DllImport("Netapi32", CharSet = CharSet.Auto, SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        private static extern int NetServerEnum(string ServerNane, int dwLevel, ref IntPtr pBuf, int dwPrefMaxLen, out int dwEntriesRead, out int dwTotalEntries, int dwServerType, string domain, out int dwResumeHandle);
        [DllImport("Netapi32", SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        private static extern int NetApiBufferFree(IntPtr pBuf);
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(StringBuilder ServerName, int level, ref IntPtr bufPtr, uint prefmaxlen, ref int entriesread, ref int totalentries, ref int resume_handle);

        public static SortedList<string, string> GetNetworkComputers()
        {
            SortedList<string, string> networkComputers = new SortedList<string, string>();
            IntPtr buffer = IntPtr.Zero;
            IntPtr tmpBuffer = IntPtr.Zero;
            // Records lie back to back in the buffer, so record i starts at buffer + i *
            // structSize.
            int structSize = Marshal.SizeOf(typeof(ServerInfo));
            int entriesread;
            int totalentries;
            int resume = 0;
            // Level 100 matches ServerInfo, and -1 as the preferred length asks for all data in
            // one buffer. The resume handle is never used for a follow-up call.
            int result = NetServerEnum(null, 100, ref buffer, -1, out entriesread, out totalentries, 3, null, out resume);
            if (result == 0)
            {
                for (int i = 0; i < totalentries; i++)
                {
                    tmpBuffer = new IntPtr(buffer.ToInt64() + (i * structSize));
                    ServerInfo svrInfo = (ServerInfo)Marshal.PtrToStructure(tmpBuffer, typeof(ServerInfo));
                    // Names are keys in a SortedList, so the result comes out sorted, and a
                    // repeated name makes Add throw.
                    networkComputers.Add(svrInfo.name, svrInfo.name);
                }
                NetApiBufferFree(buffer);
            }
            return networkComputers;
        }

        public static List<ShareInfo> EnumNetShares(string Server)
        {
            List<ShareInfo> ShareInfos = new List<ShareInfo>();
            int entriesread = 0;
            int totalentries = 0;
            int resume_handle = 0;
            int nStructSize = Marshal.SizeOf(typeof(ShareInfo));
            IntPtr bufPtr = IntPtr.Zero;

            StringBuilder server = new StringBuilder(Server);
            // uint.MaxValue asks for all entries in one buffer. The pointer walk below steps
            // forward one ShareInfo size per entry.
            int ret = NetShareEnum(server, 1, ref bufPtr, uint.MaxValue, ref entriesread, ref totalentries, ref resume_handle);
            if (ret == 0)
            {
                IntPtr currentPtr = bufPtr;
                for (int i = 0; i < entriesread; i++)
                {
                    ShareInfo shi1 = (ShareInfo)Marshal.PtrToStructure(currentPtr, typeof(ShareInfo));
                    ShareInfos.Add(shi1);
                    currentPtr = new IntPtr(currentPtr.ToInt64() + nStructSize);
                }
                // The buffer is freed only on success. The share strings were already marshaled
                // into managed strings, so they stay valid after this.
                NetApiBufferFree(bufPtr);
            }
            return ShareInfos;
        }
    }
}
