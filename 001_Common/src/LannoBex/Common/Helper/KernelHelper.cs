/*
 * Gathers Win32 interop declarations from user32, gdi32, kernel32, shell32, comctl32 and uxtheme,
 * plus shell and list-view constants, as static members for other code to call. Three managed
 * wrappers sit on top. GetIdleTime and GetLastInputTime read the tick of the last user input
 * through GetLastInputInfo, and GetPixelColor reads one screen pixel through the desktop window's
 * device context. The structs mirror native layouts that those calls fill in, so their field order
 * and sizes must stay as they are.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LannoBex.Common.Helper
{
    public class KernelHelper
    {
        /// <summary>
        /// Record filled by SHGetFileInfo. The two strings are marshalled as inline character
        /// buffers of 260 and 80, so the size passed as cbSizeFileInfo must match this layout.
        /// </summary>
        public struct SHFILEINFO
        {
            public System.IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }
        /// <summary>
        /// Input record for GetLastInputInfo; cbSize must hold the record size, dwTime gets the tick count of the last input.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }
        /// <summary>
        /// LVM_GETIMAGELIST and LVM_SETIMAGELIST are LVM_FIRST plus 2 and 3 (4096 + 2 = 4098). The
        /// LVSIL values choose which image list those messages address.
        /// </summary>
        public const uint LVM_FIRST = 4096u;
        public const uint LVM_GETIMAGELIST = 4098u;
        public const uint LVM_SETIMAGELIST = 4099u;
        public const uint LVSIL_NORMAL = 0u;
        public const uint LVSIL_SMALL = 1u;
        public const uint LVSIL_STATE = 2u;
        public const uint LVSIL_GROUPHEADER = 3u;
        /// <summary>
        /// SHGFI_ values are bit flags, combined with | for the uFlags argument of SHGetFileInfo.
        /// </summary>
        public const uint SHGFI_DISPLAYNAME = 512u;
        public const uint SHGFI_ICON = 256u;
        public const uint SHGFI_LARGEICON = 0u;
        public const uint SHGFI_SMALLICON = 1u;
        public const uint SHGFI_SYSICONINDEX = 16384u;
        public const uint FILE_ATTRIBUTE_NORMAL = 128u;
        public const uint SHGFI_TYPENAME = 1024u;
        public const uint SHGFI_USEFILEATTRIBUTES = 16u;
        /// <summary>
        /// WM_NCLBUTTONDOWN with HT_CAPTION, sent after ReleaseCapture, is the common Win32 way to
        /// drag a window as if by its title bar. HTCAPTION is the same value under a second name.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 161;
        public const int HT_CAPTION = 2;
        public const int HTCAPTION = HT_CAPTION;

        [DllImport("User32.dll")]
        public static extern bool LockWorkStation();
        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();
        [DllImport("user32.dll")]
        public static extern bool SetCaretBlinkTime(uint uMSeconds);
        [DllImport("User32.dll")]
        public static extern bool CreateCaret(System.IntPtr hWnd, int hBitmap, int nWidth, int nHeight);
        [DllImport("User32.dll")]
        public static extern bool SetCaretPos(int x, int y);
        [DllImport("User32.dll")]
        public static extern bool DestroyCaret();
        [DllImport("User32.dll")]
        public static extern bool ShowCaret(System.IntPtr hWnd);
        [DllImport("User32.dll")]
        public static extern bool HideCaret(System.IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern System.IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref Point lpPoint);
        [DllImport("user32.dll")]
        public static extern System.IntPtr GetDC(System.IntPtr hwnd);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(System.IntPtr hwnd, System.IntPtr hdc);
        [DllImport("gdi32.dll")]
        public static extern uint GetPixel(System.IntPtr hdc, int x, int y);
        /// <summary>
        /// Two SendMessage overloads share the entry point: this one takes a uint message and an
        /// IntPtr lParam, the one further down takes plain ints.
        /// </summary>
        [DllImport("user32")]
        public static extern System.IntPtr SendMessage(System.IntPtr hWnd, uint msg, uint wParam, System.IntPtr lParam);
        [DllImport("comctl32")]
        public static extern bool ImageList_Destroy(System.IntPtr hImageList);
        [DllImport("shell32")]
        public static extern System.IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);
        [DllImport("uxtheme", CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(System.IntPtr hWnd, string pszSubAppName, string pszSubIdList);
        [DllImport("user32.dll")]
        public static extern int SendMessage(System.IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        public static uint GetIdleTime()
        {
            LASTINPUTINFO lastInPut = default(LASTINPUTINFO);
            // cbSize must hold the struct size, 8 bytes for two uints, before the call, or the
            // record is rejected.
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);

            // Get last-input info
            GetLastInputInfo(ref lastInPut);

            // Both values are millisecond ticks that wrap around. The unsigned subtraction still
            // gives the right gap across one wrap: TickCount 100 after dwTime 4,294,967,200 yields
            // 196.
            return ((uint)System.Environment.TickCount - lastInPut.dwTime);
        }

        public static long GetTickCount()
        {
            // Environment.TickCount is a signed int, so this value turns negative once the tick
            // passes int.MaxValue, unlike the unsigned values above.
            return System.Environment.TickCount;
        }

        public static long GetLastInputTime()
        {
            LASTINPUTINFO lastInPut = default(LASTINPUTINFO);
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            // The Win32 error code, kept because of SetLastError on the import, becomes the
            // exception message.
            if (!GetLastInputInfo(ref lastInPut))
                throw new System.Exception(Marshal.GetLastWin32Error().ToString());
            else
                return lastInPut.dwTime;
        }
        /// <summary>
        /// 取屏幕某一点的颜色
        /// </summary>
        public static Color GetPixelColor(Point position)
        {
            System.IntPtr hWnd = GetDesktopWindow();
            // The device context is released right after the single GetPixel read.
            System.IntPtr hDC = GetDC(hWnd);
            uint color = GetPixel(hDC, position.X, position.Y);
            ReleaseDC(hWnd, hDC);
            // GetPixel returns a COLORREF laid out as 0x00BBGGRR, with red in the low byte;
            // 0x00336699 gives R 0x99, G 0x66, B 0x33.
            int R = (int)(color & 0x000000FF); //R
            int G = (int)((color & 0x0000FF00) >> 8); //G
            int B = (int)((color & 0x00FF0000) >> 16); //B
            return Color.FromArgb(R, G, B);
        }
    }
}
