/*
 * Turns a file path, shortcut, web address or special-folder id into a WPF BitmapSource icon, plus
 * a display name and type name, by calling shell32 and comctl32. GetFileIcon hands a path to
 * GetFileInfo. GetFileInfo asks SHGetFileInfoW for an icon index and icon handle and passes them
 * to GetBitmapSource, which tries the extra-large system image list first. Each shell icon handle
 * is turned into a bitmap first and destroyed afterwards. GetShortcutFileInfo is the exception: it
 * stores the raw handle on its ShortcutItem.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Interop;

namespace Library
{
    public class GetIcon
    {
        /// <summary>
        /// Takes an item id list pointer instead of a path; it is an overload of the string-path
        /// import below.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr SHGetFileInfoW(IntPtr ppidl, FileAttributesFlags dwFileAttributes, ref SHFILEINFOW sfi, int cbFileInfo, SHGFI uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern IntPtr SHGetFileInfoW(string pszPath, FileAttributesFlags dwFileAttributes, ref SHFILEINFOW psfi, uint cbSizeFileInfo, SHGFI uFlags);

        //  Retrieves the system image list index for the icon image
        [DllImport("shell32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SHGetFileInfo(IntPtr ppidl, FileAttributesFlags dwFileAttributes, ref SHFILEINFOW sfi, int cbFileInfo, SHGFI uFlags);

        [DllImport("comctl32.dll", SetLastError = true)]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, ref IntPtr ppidl);

        /// <summary>
        /// Imported by ordinal rather than by name, so the export number must match what shell32
        /// exposes.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#727")]
        public static extern Int32 SHGetImageList(Int32 iImageList, ref Guid riid, out IImageList ppv);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Returns null only for a null or empty name; GetFileInfo returns true for every other
        /// input, even when the shell finds nothing.
        /// </summary>
        public static CItem GetFileIcon(string filename)
        {
            CItem item = new CItem();
            if (GetFileInfo(filename, ref item))
            {
                return item;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Tries three icon sources in order: the image list from SHGetImageList at index iIcon,
        /// then hIcon when no list handle was passed, then the passed list at index iIcon. The
        /// icons taken from a list are destroyed here; hIcon stays the caller's.
        /// </summary>
        public static BitmapSource GetBitmapSource(int iIcon, IntPtr hIcon, IntPtr shinfoPtrList)
        {
            IImageList iList;
            // The interface id passed as riid; SHGetImageList fills iList only when it can supply
            // the requested interface.
            Guid rid = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
            SHGetImageList((int)ImageListIconSize.ExtraLarge, ref rid, out iList);
            IntPtr pIcon = System.IntPtr.Zero;
            if (iList != null)
            {
                // iIcon is a system image list index, so the same index picks the matching entry
                // in the extra-large list.
                iList.GetIcon(iIcon, 1, ref pIcon);
            }

            if (pIcon != IntPtr.Zero)
            {
                try
                {
                    // The bitmap is created before the finally block runs, so destroying pIcon
                    // afterwards does not affect the returned image.
                    return Imaging.CreateBitmapSourceFromHIcon(pIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DestroyIcon(pIcon);
                }
            }
            else if (shinfoPtrList == IntPtr.Zero && hIcon != IntPtr.Zero)
            {
                // hIcon is not destroyed here; callers such as GetSpecialItem and GetFileInfo
                // destroy it after this call returns.
                return Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            else
            {
                IntPtr icon = ImageList_GetIcon(shinfoPtrList, iIcon, 1);
                try
                {
                    return Imaging.CreateBitmapSourceFromHIcon(icon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DestroyIcon(icon);
                }
            }
        }

        public static CItem GetSpecialItem(int csidl)
        {
            CItem item = new CItem();
            IntPtr ptrList = IntPtr.Zero;
            // csidl selects the special folder; the call allocates an item id list in ptrList,
            // which is freed below.
            SHGetSpecialFolderLocation(IntPtr.Zero, csidl, ref ptrList);
            SHFILEINFOW sh = new SHFILEINFOW();

            SHGFI flags = SHGFI.PIDL | SHGFI.ICON | SHGFI.DISPLAYNAME;
            // The pidl can be freed right after this call because the display name and icon are
            // already copied into sh.
            SHGetFileInfo(ptrList, 0, ref sh, Marshal.SizeOf(sh), flags);
            Marshal.FreeCoTaskMem(ptrList);
            // Passing a zero list handle makes GetBitmapSource fall back to sh.hIcon when the
            // extra-large list gives no icon, so this step must come before DestroyIcon.
            item.image = GetBitmapSource(sh.iIcon, sh.hIcon, IntPtr.Zero);
            DestroyIcon(sh.hIcon);
            item.name = sh.szDisplayName;
            return item;
        }

        //读取快捷方式文件的相关信息
        public static bool GetShortcutFileInfo(string shortcutPath, ref ShortcutItem item)
        {
            SHFILEINFOW sh = new SHFILEINFOW();

            SHGFI flags = SHGFI.ICON | SHGFI.SYSICONINDEX | SHGFI.TYPENAME | SHGFI.DISPLAYNAME;

            // With SYSICONINDEX set, the return value is the system image list handle, which is
            // kept as SysiIconList.
            IntPtr iconIndex = SHGetFileInfoW(shortcutPath, FileAttributesFlags.NORMAL, ref sh, (uint)Marshal.SizeOf(sh), flags);
            item.SysIconIndex = sh.iIcon;
            // The handle is not destroyed here, so the ShortcutItem's holder becomes responsible
            // for it.
            item.SyshIcon = sh.hIcon;
            item.SysiIconList = iconIndex;
            item.AppName = sh.szDisplayName;
            return true;
        }


        //读取文件或者文件夹的信息
        private static bool GetFileInfo(string fileName, ref CItem item)
        {
            if (fileName == null || fileName == "")
            {
                return false;
            }

            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            bool isUrl = fileName.StartsWith("http://") || fileName.StartsWith("https://");
            if (ext == ".lnk" || ext == ".url" || isUrl)
            {

                IntPtr iList = IntPtr.Zero;

                SHFILEINFOW sh = new SHFILEINFOW();
                if (ext == ".lnk")
                {
                    // The returned image list handle becomes GetBitmapSource's last fallback when
                    // neither the extra-large list nor the handle path applies.
                    iList = SHGetFileInfoW(fileName, FileAttributesFlags.NORMAL, ref sh, (uint)Marshal.SizeOf(sh), SHGFI.ICON | SHGFI.SYSICONINDEX);
                }
                else
                {
                    //取系统默认的Url图标
                    iList = SHGetFileInfoW(AppDomain.CurrentDomain.BaseDirectory + "dummy.url", FileAttributesFlags.NORMAL, ref sh, (uint)Marshal.SizeOf(sh), SHGFI.ICON | SHGFI.SYSICONINDEX);
                }
                // For web addresses nothing is looked up for the address itself; the icon comes
                // from the "dummy.url" lookup above.
                item.image = GetBitmapSource(sh.iIcon, sh.hIcon, iList);
                // GetBitmapSource leaves sh.hIcon alone, so it is released here, after the bitmap
                // exists.
                DestroyIcon(sh.hIcon);

                // Web addresses get no name, so item.name stays null for them.
                if (!isUrl)
                {
                    SHFILEINFOW sh1 = new SHFILEINFOW();
                    // A second query is needed because the icon query above asked only for ICON
                    // and SYSICONINDEX.
                    SHGetFileInfoW(fileName, FileAttributesFlags.NORMAL, ref sh1, (uint)Marshal.SizeOf(sh1), SHGFI.TYPENAME | SHGFI.DISPLAYNAME);
                    item.name = sh1.szDisplayName;
                }
                return true;
            }
            else
            {
                SHFILEINFOW sh = new SHFILEINFOW();
                // One call fetches the icon, type name and display name together for ordinary
                // files and folders.
                SHGetFileInfoW(fileName, FileAttributesFlags.NORMAL, ref sh, (uint)Marshal.SizeOf(sh), SHGFI.ICON | SHGFI.SYSICONINDEX | SHGFI.TYPENAME | SHGFI.DISPLAYNAME);
                item.image = GetBitmapSource(sh.iIcon, sh.hIcon, IntPtr.Zero);
                DestroyIcon(sh.hIcon);
                item.type = sh.szTypeName;
                // Strips the file's extension when the shell shows it. "report.docx" becomes
                // "report"; a folder "v1.2", or "v1.2" shown for "v1.2.txt", stays as it is.
                item.name = !Directory.Exists(fileName) && sh.szDisplayName.EndsWith(ext, StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(sh.szDisplayName) : sh.szDisplayName;
                return true;
            }
        }

    }
    /// <summary>
    /// Result of GetFileIcon and GetSpecialItem; type is filled only on the ordinary-file path.
    /// </summary>
    public class CItem
    {
        public BitmapSource image { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }

    public class AppItem
    {
        public BitmapSource Icon { get; set; }
        public string AppName { get; set; }
        public string Path { get; set; }
        public string MetroId { get; set; }
        public string AppTime { get; set; }
        public string TargetPath { get; set; }
        public string MetroIconRelPath { get; set; }
        public uint MetroIconColor { get; set; }
        public bool AllowRemove { get; set; }
    }

    /// <summary>
    /// Adds the raw values GetShortcutFileInfo copies from SHGetFileInfoW: icon index, icon handle
    /// and image list handle.
    /// </summary>
    public class ShortcutItem : AppItem
    {
        public int SysIconIndex { get; set; }
        public IntPtr SyshIcon { get; set; }
        public IntPtr SysiIconList { get; set; }
    }
}
