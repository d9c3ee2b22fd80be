using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Nordalix.Satsuma.Utility
{
    public static class Shell
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            /// <summary>
            /// Contains the handle to the icon that represents the file. 
            /// You are responsible for destroying this handle with DestroyIcon when you are finished with it.
            /// Can be NULL.
            /// </summary>
            public IntPtr hIcon;

            /// <summary>
            /// t contains the index of the icon in the system image list.
            /// </summary>
            public IntPtr iIcon;
            
            /// <summary>
            /// Specifies the attributes of the file object. 
            /// For a description of these attributes, see the IShellFolder::GetAttributesOf method.
            /// </summary>
            public uint dwAttributes;
            
            /// <summary>
            /// Contains the display name of the file.
            /// Can be empty string ("").
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            
            /// <summary>
            /// Contains the type of the file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Retrieves information about an object in the file system, such as a file, folder, directory, or drive root. Declared as SHGetFileInfoA.
        /// </summary>
        /// <param name="pszPath">
        /// A pointer to a null-terminated string of maximum length MAX_PATH that contains the path and file name. 
        /// Both absolute and relative paths are valid.
        /// 
        /// If the uFlags parameter includes the SHGFI_PIDL flag, this parameter must be the address of an ITEMIDLIST 
        /// (PIDL) structure that contains the list of item identifiers that uniquely identifies the file within the Shell's namespace. 
        /// The PIDL must be a fully qualified PIDL. 
        /// Relative PIDLs are not allowed.
        /// 
        /// If the uFlags parameter includes the SHGFI_USEFILEATTRIBUTES flag, this parameter does not have to be a valid file name. 
        /// The function will proceed as if the file exists with the specified name and with the file attributes passed in the dwFileAttributes parameter. 
        /// This allows you to obtain information about a file type by passing just the extension for pszPath and passing 
        /// FILE_ATTRIBUTE_NORMAL in dwFileAttributes.
        /// 
        /// This string can use either short (the 8.3 form) or long file names.
        /// </param>
        /// <param name="dwFileAttributes">
        /// A combination of one or more file attribute flags (FILE_ATTRIBUTE_ values as defined in Winnt.h). 
        /// If uFlags does not include the SHGFI_USEFILEATTRIBUTES flag, this parameter is ignored.
        /// </param>
        /// <param name="psfi">A pointer to a SHFILEINFO structure to receive the file information.</param>
        /// <param name="cbSizeFileInfo">The size, in bytes, of the SHFILEINFO structure pointed to by the psfi parameter.</param>
        /// <param name="uFlags">The flags that specify the file information to retrieve.</param>
        /// <returns>Returns a value whose meaning depends on the uFlags parameter.</returns>
        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo")]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0; // 'Large icon
        private const uint SHGFI_SMALLICON = 0x1; // 'Small icon

        public static ImageSource GetFileIcon(string filename)
        {
            ImageSource icon = null;

            SHFILEINFO shfi = new SHFILEINFO();
            SHGetFileInfo(filename, 0, ref shfi, (uint)Marshal.SizeOf(shfi), SHGFI_ICON);

            if (shfi.hIcon == IntPtr.Zero)
                return icon;
            
            Icon imageIcon = Icon.FromHandle(shfi.hIcon);
            if (imageIcon != null)
                icon = Imaging.CreateBitmapSourceFromHIcon(imageIcon.Handle, new Int32Rect(0, 0, imageIcon.Width, imageIcon.Height), BitmapSizeOptions.FromEmptyOptions());

            DestroyIcon(shfi.hIcon);
            return icon;
        }
    }
}
