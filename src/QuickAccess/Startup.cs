using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Globalization;
using System.Reflection;

namespace QuickAccess
{
    /// <summary>
    /// Process entry point. Loads localized texts, exits early for guest and domain-guest accounts,
    /// and lets only one instance run.
    /// </summary>
    public class Startup
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public Int32 Attributes;
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_GROUPS
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 GroupCount;
            /// <summary>
            /// Only used for Marshal.OffsetOf of Groups. The loop in IsDomainGuest walks GroupCount
            /// entries itself, so SizeConst does not limit how many groups are read.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ANYSIZE_ARRAY)]
            public SID_AND_ATTRIBUTES[] Groups;
        }

        private const int ANYSIZE_ARRAY = 100;
        private enum TOKEN_INFORMATION_CLASS
        {
            /// <summary>
            /// The buffer receives a TOKEN_USER structure that contains the user account of the token.
            /// </summary>
            TokenUser = 1,
            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the group accounts associated with the token.
            /// </summary>
            TokenGroups,
            /// <summary>
            /// The buffer receives a TOKEN_PRIVILEGES structure that contains the privileges of the token.
            /// </summary>
            TokenPrivileges,
            /// <summary>
            /// The buffer receives a TOKEN_OWNER structure that contains the default owner security identifier (SID) for newly created objects.
            /// </summary>
            TokenOwner,
            /// <summary>
            /// The buffer receives a TOKEN_PRIMARY_GROUP structure that contains the default primary group SID for newly created objects.
            /// </summary>
            TokenPrimaryGroup,
            /// <summary>
            /// The buffer receives a TOKEN_DEFAULT_DACL structure that contains the default DACL for newly created objects.
            /// </summary>
            TokenDefaultDacl,
            /// <summary>
            /// The buffer receives a TOKEN_SOURCE structure that contains the source of the token. TOKEN_QUERY_SOURCE access is needed to retrieve this information.
            /// </summary>
            TokenSource,
            /// <summary>
            /// The buffer receives a TOKEN_TYPE value that indicates whether the token is a primary or impersonation token.
            /// </summary>
            TokenType,
            /// <summary>
            /// The buffer receives a SECURITY_IMPERSONATION_LEVEL value that indicates the impersonation level of the token. If the access token is not an impersonation token, the function fails.
            /// </summary>
            TokenImpersonationLevel,
            /// <summary>
            /// The buffer receives a TOKEN_STATISTICS structure that contains various token statistics.
            /// </summary>
            TokenStatistics,
            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the list of restricting SIDs in a restricted token.
            /// </summary>
            TokenRestrictedSids,
            /// <summary>
            /// The buffer receives a DWORD value that indicates the Terminal Services session identifier that is associated with the token.
            /// </summary>
            TokenSessionId,
            /// <summary>
            /// The buffer receives a TOKEN_GROUPS_AND_PRIVILEGES structure that contains the user SID, the group accounts, the restricted SIDs, and the authentication ID associated with the token.
            /// </summary>
            TokenGroupsAndPrivileges,
            /// <summary>
            /// Reserved.
            /// </summary>
            TokenSessionReference,
            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token includes the SANDBOX_INERT flag.
            /// </summary>
            TokenSandBoxInert,
            /// <summary>
            /// Reserved.
            /// </summary>
            TokenAuditPolicy,
            /// <summary>
            /// The buffer receives a TOKEN_ORIGIN value. 
            /// </summary>
            TokenOrigin,
        }
        [DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSid", SetLastError = true)]
        private static extern bool externConvertSidToStringSid(IntPtr lpSid, ref IntPtr lpStringSid);
        [DllImport("advapi32.dll", EntryPoint = "GetTokenInformation", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, IntPtr TokenInformation, uint TokenInformationLength, out uint ReturnLength);

        private const string QUICKACCESS_REG_PATH = @"SOFTWARE\OEM\Quick Access";
        private static System.Threading.Mutex s_Mutex;
        /// <summary>
        /// Cleared when the first argument is "-hide". It is set before the window is created, so
        /// MainWindow can read it.
        /// </summary>
        public static bool IsActivate = true;
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new App();
            // Resources loaded here are replaced wholesale further down, not merged.
            app.InitializeComponent();

            ResourceDictionary DictMUI = null;
            try
            {
                // Try to load resource dictionary.
                DictMUI = Application.LoadComponent(new Uri(@"/QuickAccess;component/MUI/" + CultureInfo.CurrentUICulture.Parent.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch
            {
                // If this file fails to load too, the exception leaves Main.
                DictMUI = Application.LoadComponent(new Uri(@"/QuickAccess;component/MUI/en.xaml", UriKind.Relative)) as ResourceDictionary;
            }
            
            app.Resources = DictMUI;

            // guest user
            if (IsGuest() || IsDomainGuest)
            {
                // Get Product name.
                var strProductName = "Alririo Quick Access";
                try
                {
                    var regPath = Registry.LocalMachine.OpenSubKey(QUICKACCESS_REG_PATH, false);
                    if (regPath != null)
                    {
                        var productName = regPath.GetValue("Product_Name");
                        if (productName != null) strProductName = productName.ToString();
                        regPath.Close();
                    }
                }
                catch { }

                // The localized text carries a %ProductName% placeholder. Returning here happens
                // before the mutex is created, so a guest launch never blocks a later instance.
                MessageBox.Show(DictMUI["MUI_MSG_Guest"].ToString().Replace("%ProductName%", strProductName), strProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }   
         
            // Only the first argument is checked, case-sensitively.
            if ((args.Length > 0) && (args[0] == "-hide"))
            {
                IsActivate = false;
            }

            // check run single instance
            bool IsNew;

            // The mutex name is the assembly's Guid attribute. First() throws if the attribute is
            // absent.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
            string guid = ((GuidAttribute)attributes.First()).Value;
            // Kept in a static field so the mutex stays referenced, and owned, for the process
            // lifetime.
            s_Mutex = new Mutex(true, guid, out IsNew);
            // A zero timeout returns at once. The creator already owns the mutex, so its wait
            // succeeds, while a process started while another instance holds it gets false.
            if ((!s_Mutex.WaitOne(0, false)))
            {
                // FindWindow matches the whole title, trailing space included.
                IntPtr ret = Library.NativeMethods.FindWindow(null, "Quick Access ");
                Library.NativeMethods.SwitchToThisWindow(ret, true);
            }
            else
            {
                app.Run(new MainWindow());
            }
        }

        /// <summary>
        /// True when any token group is a domain's Domain Guests group, i.e. a SID of the form
        /// S-1-5-21-...-514.
        /// </summary>
        public static Boolean IsDomainGuest
        {
            get 
            { 
                // Changes the principal policy for the whole app domain on every read.
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    uint dwLength = 0;
                    bool ret = false;
                    // Sizing call: with no buffer it fails and only reports the needed byte count
                    // in dwLength.
                    ret = GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenGroups, IntPtr.Zero, dwLength, out dwLength);
                    IntPtr lpTokenGroup = Marshal.AllocHGlobal((int)dwLength);
                    try
                    {
                        ret = GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenGroups, lpTokenGroup, dwLength, out dwLength);
                        if (ret)
                        {
                            uint GroupCount = (uint)Marshal.ReadInt32(lpTokenGroup);
                            // OffsetOf accounts for pointer alignment: Groups starts at byte 4 in
                            // a 32-bit process and byte 8 in a 64-bit one.
                            IntPtr Groups = (IntPtr)((long)lpTokenGroup + (long)Marshal.OffsetOf(typeof(TOKEN_GROUPS), "Groups"));
                            for (uint i = 0; i < GroupCount; i++)
                            {
                                SID_AND_ATTRIBUTES SIDAndAttributes = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(Groups, typeof(SID_AND_ATTRIBUTES));
                                // The Sid pointers point into lpTokenGroup, so they are only valid
                                // until it is freed below.
                                string psz = ConvertSidToStringSid(ref SIDAndAttributes.Sid);
                                if ((psz.EndsWith("-514")) && (psz.StartsWith("S-1-5-21")))
                                    return true;
                                // The stride is 8 bytes in 32-bit and 16 in 64-bit (pointer, int,
                                // padding).
                                Groups = (IntPtr)((long)Groups + Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES)));
                            }
                        }
                    }
                    finally
                    {
                        // Runs on the early return true as well.
                        Marshal.FreeHGlobal(lpTokenGroup);
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Returns an empty string if conversion fails, so the caller's prefix and suffix tests
        /// simply don't match.
        /// </summary>
        private static string ConvertSidToStringSid(ref IntPtr Sid)
        {
            bool ret;
            string psz = "";
            IntPtr lpSidStr = IntPtr.Zero;
            ret = externConvertSidToStringSid(Sid, ref lpSidStr);
            if (ret)
                psz = Marshal.PtrToStringAnsi(lpSidStr);
            // FreeHGlobal releases with LocalFree, which this API's output requires. On failure
            // the pointer is still zero and nothing is freed.
            Marshal.FreeHGlobal(lpSidStr);
            return psz;
        }
        /// <summary>
        /// True for members of the built-in Guests group.
        /// </summary>
        public static bool IsGuest()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (principal.IsInRole(WindowsBuiltInRole.Guest))
                    return true;
            }
            return false;
        }
    }
}
