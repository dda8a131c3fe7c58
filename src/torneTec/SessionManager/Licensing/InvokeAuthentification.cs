/*
 * Shows the standard Windows credential dialog and returns the entered user name, password and
 * domain as strings. GetCredentialsByWindowsDialog fills a CREDUI_INFO with the caption and
 * message, calls CredUIPromptForWindowsCredentials to get a packed authentication buffer, then
 * calls CredUnPackAuthenticationBuffer to split that buffer into three text fields. The two calls
 * must run in this order, because the second reads the buffer the first returns.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace torneTec.SessionManager.Licensing
{
    class InvokeAuthentification
    {
        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        static extern bool CredUnPackAuthenticationBuffer(int dwFlags, IntPtr pAuthBuffer, UInt32 cbAuthBuffer,
         StringBuilder pszUserName, ref int pcchMaxUserName, StringBuilder pszDomainName, ref int pcchMaxDomainame,
          StringBuilder pszPassword, ref int pcchMaxPassword);


        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        static extern int CredUIPromptForWindowsCredentials(ref CREDUI_INFO notUsedHere,
          int authError, ref uint authPackage, IntPtr InAuthBuffer, UInt32 InAuthBufferSize,
          out IntPtr refOutAuthBuffer, out uint refOutAuthBufferSize, ref bool fSave, int flags);


        /// <summary>
        /// Required structure for CredUIPromptForWindowsCredentials
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }


        [DllImport("ole32.dll")]
        public static extern void CoTaskMemFree(IntPtr ptr);

        /// <summary>
        /// The three out values start as empty strings and are overwritten only when the dialog
        /// returns 0 and unpacking succeeds, so a cancelled or failed prompt gives the caller three
        /// empty strings.
        /// </summary>
        public static void GetCredentialsByWindowsDialog(string boldMessage, string lowerMessage, out string user, out string password, out string domain)
        {
            user = string.Empty;
            password = string.Empty;
            domain = string.Empty;

            CREDUI_INFO adInfo = new CREDUI_INFO();
            adInfo.pszCaptionText = boldMessage;
            adInfo.pszMessageText = lowerMessage;

            // The prompt API reads cbSize to learn the structure's size, so it is set from the
            // marshaled size after the other fields are filled.
            adInfo.cbSize = Marshal.SizeOf(adInfo);
            UInt32 authPackage = 0;
            IntPtr outAuthBuffer = new IntPtr();
            UInt32 outAuthBufferSize;
            bool lSave = false;

            int returnValue = CredUIPromptForWindowsCredentials(ref adInfo, 0, ref authPackage,
              IntPtr.Zero, 0, out outAuthBuffer, out outAuthBufferSize, ref lSave, 1);

            // Each builder has a capacity of 100, matching the max lengths passed by ref, which
            // the unpack call treats as buffer sizes in characters.
            StringBuilder usernameNew = new StringBuilder(100);
            StringBuilder passwordNew = new StringBuilder(100);
            StringBuilder domainNew = new StringBuilder(100);
            int maxUserName = 100;
            int maxDomain = 100;
            int maxPassword = 100;

            if (returnValue == 0 && CredUnPackAuthenticationBuffer(0, outAuthBuffer, outAuthBufferSize, usernameNew,
                    ref maxUserName, domainNew, ref maxDomain, passwordNew, ref maxPassword))
            {
                // The prompt call allocated the packed buffer; it can be freed before copying,
                // because the strings already sit in the managed builders.
                CoTaskMemFree(outAuthBuffer);
                user = usernameNew.ToString();
                password = passwordNew.ToString();
                domain = domainNew.ToString();
            }
        }

    }
}
