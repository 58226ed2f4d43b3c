using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ylva.NativeHelpers
{
    /// <summary>
    /// Native Windows calls. On other systems (Mono on Linux) the DLLs don't exist, so these do
    /// nothing there.
    /// </summary>
    internal static class ListViewTheme
    {
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        /// <summary>
        /// Gives the list view the Explorer look.
        /// </summary>
        internal static void SetNative(IntPtr handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetWindowTheme(handle, "Explorer", null);
            }
        }
    }

    internal static class TextBoxPlaceHolder
    {
        private const int EM_SETCUEBANNER = 0x1501;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        /// <summary>
        /// Shows text in the empty text box until the user types.
        /// </summary>
        internal static void Set(IntPtr handle, string text)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SendMessage(handle, EM_SETCUEBANNER, IntPtr.Zero, text);
            }
        }
    }

    internal static class DesktopBridge
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// True when the process runs inside an app package. Windows before 8 has no packages.
        /// </summary>
        internal static bool IsRunningAsUwp()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version < new Version(6, 2))
            {
                return false;
            }

            int length = 0;
            return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
        }
    }
}
