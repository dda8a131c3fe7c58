using DongleMigration.Properties;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// The user settings of the application, as the session manager reads them. Each value is read
    /// anew, so a changed setting applies at the next access.
    /// </summary>
    internal static class ApplicationSettings
    {
        internal static bool SupportFirmCodeTestDongle
        {
            get { return Settings.Default.SupportFirmCodeTestDongle; }
        }

        internal static bool SupportFirmCodeTornetecDongle
        {
            get { return Settings.Default.SupportFirmCodeTornetecDongle; }
        }

        internal static bool SupportFirmCodeTestAct
        {
            get { return Settings.Default.SupportFirmCodeTestAct; }
        }

        internal static bool SupportFirmCodeTornetecAct
        {
            get { return Settings.Default.SupportFirmCodeTornetecAct; }
        }

        internal static string GatewayAddress
        {
            get { return Settings.Default.GatewayAddress; }
        }

        internal static string CustomProxy
        {
            get { return Settings.Default.CustomProxy; }
        }

        internal static string ProxyUser
        {
            get { return Settings.Default.ProxyUser; }
        }

        internal static string ProxyPassword
        {
            get { return Settings.Default.ProxyPassword; }
        }

        internal static string ProxyDomain
        {
            get { return Settings.Default.ProxyDomain; }
        }
    }
}
