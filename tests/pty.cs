using System;
using System.Runtime.InteropServices;
using System.Text;

namespace obrovik.Tests
{
    /// <summary>
    /// A pseudo-terminal pair made with libc: operatedevice opens the serial side by its path, and
    /// the test reads what arrives on the other side.
    /// </summary>
    sealed class pty : IDisposable
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
        [DllImport("libc")]
        private static extern IntPtr ttyname(int fd);
        [DllImport("libc")]
        private static extern int poll(ref pollfd fds, uint nfds, int timeout);
        [DllImport("libc")]
        private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")]
        private static extern int close(int fd);

        [StructLayout(LayoutKind.Sequential)]
        private struct pollfd
        {
            public int fd;
            public short events;
            public short revents;
        }

        private readonly int master;
        private readonly int slave;
        public readonly string path;

        public pty()
        {
            if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new InvalidOperationException("openpty failed: " + Marshal.GetLastWin32Error());
            }
            // The test keeps its own handle on the serial side, so what was written stays
            // readable after operatedevice closes the port.
            path = Marshal.PtrToStringAnsi(ttyname(slave));
        }

        // Everything that has arrived, waiting up to timeout ms for the first bytes.
        public string received(int timeout = 2000)
        {
            StringBuilder text = new StringBuilder();
            byte[] buf = new byte[4096];
            pollfd p = new pollfd { fd = master, events = 1 };
            while (poll(ref p, 1, text.Length == 0 ? timeout : 200) > 0)
            {
                int n = (int)read(master, buf, (IntPtr)buf.Length);
                if (n <= 0)
                {
                    break;
                }
                text.Append(Encoding.UTF8.GetString(buf, 0, n));
            }
            return text.ToString();
        }

        public void Dispose()
        {
            close(master);
            close(slave);
        }
    }
}
