using System.Collections.Generic;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// Defines license manager constants.
    /// </summary>
    internal static class Constants
    {
        #region Definitions

        /// <summary>
        /// Firmcode of torneTec (dongles and containers).
        /// </summary>
        internal const uint FirmCodeTornetecDongle = 102372;

        /// <summary>
        /// Firmcode of torneTec (licenses).
        /// </summary>
        internal const uint FirmCodeTornetecAct = 5000349;
        
        /// <summary>
        /// Firmcode of torneTec testing software (dongles and containers).
        /// </summary>
        internal const uint FirmCodeTestDongle = 10;

        /// <summary>
        /// Firmcode of test torneTec licenses.
        /// </summary>
        internal const uint FirmCodeTestAct = 5010;

        /// <summary>
        /// Firmcode of WIBU-KEY dongle (dongles and containers).
        /// </summary>
        internal const int FirmCodeTornetecWibuKey = 470;

        /// <summary>
        /// Product code of torneTec licenses for containers.
        /// </summary>
        internal const int ProductCodeTornetecContainer = 3;
        
        /// <summary>
        /// Id for torneTec WIBU-KEY.
        /// </summary>
        internal const int ProductCodeWibuKeyId = 1;

        #endregion

        #region Properties

        /// <summary>
        /// Get a list with all supported firmcodes.
        /// </summary>
        internal static List<uint> FirmCodes
        {
            // Each list is rebuilt from ApplicationSettings on every read, so setting changes
            // apply at the next access and callers may modify the returned list. With every
            // setting off the list is empty.
            get
            {
                List<uint> firmCodesToSupport = new List<uint>();

                if (ApplicationSettings.SupportFirmCodeTestDongle)
                {
                    firmCodesToSupport.Add(Constants.FirmCodeTestDongle);
                }

                if (ApplicationSettings.SupportFirmCodeTornetecDongle)
                {
                    firmCodesToSupport.Add(Constants.FirmCodeTornetecDongle);
                }

                if (ApplicationSettings.SupportFirmCodeTestAct)
                {
                    firmCodesToSupport.Add(Constants.FirmCodeTestAct);
                }

                if (ApplicationSettings.SupportFirmCodeTornetecAct)
                {
                    firmCodesToSupport.Add(Constants.FirmCodeTornetecAct);
                }

                return firmCodesToSupport;
            }
        }

        /// <summary>
        /// Get a list with firmcodes used for dongles.
        /// </summary>
        internal static List<uint> FirmCodesDongle
        {
            get
            {
                // The order differs from FirmCodes: the production dongle firm code comes first,
                // then the test one. DongleMigration passes this list into the remote context
                // buffers, so an empty list reaches them unchanged.
                List<uint> firmCodesToSupport = new List<uint>();

                if (ApplicationSettings.SupportFirmCodeTornetecDongle)
                {
                    firmCodesToSupport.Add(Constants.FirmCodeTornetecDongle);
                }

                if (ApplicationSettings.SupportFirmCodeTestDongle)
                {
                    firmCodesToSupport.Add(Constants.FirmCodeTestDongle);
                }

                return firmCodesToSupport;
            }
        }

        /// <summary>
        /// Get a list with firmcodes used for licenses.
        /// </summary>
        internal static List<uint> FirmCodesAct
        {
            get
            {
                // Licence firm codes only, production first; the dongle firm codes are not
                // included.
                List<uint> firmCodesToSupport = new List<uint>();

                if (ApplicationSettings.SupportFirmCodeTornetecAct)
                {
                    firmCodesToSupport.Add(Constants.FirmCodeTornetecAct);
                }

                if (ApplicationSettings.SupportFirmCodeTestAct)
                {
                    firmCodesToSupport.Add(Constants.FirmCodeTestAct);
                }

                return firmCodesToSupport;
            }
        }

        #endregion
    }
}
