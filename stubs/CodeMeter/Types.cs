// Stand-in for the CodeMeter runtime's .NET API: the options and structures that the project
// passes to Api and reads back, written from its callers. See README.md.
using System;

namespace CodeMeter
{
    public enum CmAccessOption
    {
        CM_ACCESS_LOCAL = 0,
        Local = CM_ACCESS_LOCAL,
        Lan = 1,
        CM_ACCESS_RMTANY = 2,
    }

    public enum CmGetBoxesOption
    {
        CM_GBX_FIRM_NONE = 0,
        CM_GBX_FIRM_ACT = 1,
    }

    [Flags]
    public enum CmGetBoxContentsOption
    {
        CM_GRC_ITEMSCAN_LICENSE = 1,
        CM_GRC_ITEMSCAN_STATUS = 2,
    }

    [Flags]
    public enum CmGetServersOption
    {
        CM_GSE_FLAG_INFO = 1,
        CM_GSE_FLAG_BOXLIST = 2,
    }

    public enum CmGetContextFileOption
    {
        CM_GCF_OPTION_WAIT_FOR_SYNC = 1,
    }

    public enum CmExecuteRemoteUpdateOption
    {
        CM_EXECREMOTEUPD_XML_IN = 1,
    }

    public enum CmGetInfoOption
    {
        CM_GET_INFO_FIRM_LIST = 1,
        EntryData = 2,
    }

    public enum GlobalProgrammingOption
    {
        CM_CP_OPTION_NEED_CREDIT = 1,
    }

    public static class CmAccess
    {
        [Flags]
        public enum Option
        {
            CM_ACCESS_LOG_NOTHING = 0,
            CM_ACCESS_LOG_ERROR = 1,
            CM_ACCESS_PUSH_LICENSE_CONTEXT = 2,
            UserLimit = 4,
            Force = 8,
        }
    }

    /// <summary>
    /// What to open: all dongles (no serial), one dongle (mask and serial), or one product item of
    /// it (product item reference, or firm and product code). A server name is for network access.
    /// </summary>
    public class CmAccess2
    {
        public CmAccess.Option Ctrl;
        public string Servername = string.Empty;
        public ushort BoxMask;
        public uint SerialNumber;
        public uint FirmCode;
        public uint ProductCode;
        public uint ProductItemReference;
    }

    /// <summary>
    /// A handle from Api.CmAccess2, remembering what it was opened for.
    /// </summary>
    public class HCMSysEntry
    {
        internal HCMSysEntry(ushort boxMask, uint serialNumber, uint productItemReference)
        {
            BoxMask = boxMask;
            SerialNumber = serialNumber;
            ProductItemReference = productItemReference;
        }

        internal ushort BoxMask { get; }

        internal uint SerialNumber { get; }

        internal uint ProductItemReference { get; }
    }

    public class CmBoxInfo
    {
        public ushort BoxMask;
        public uint SerialNumber;
    }

    /// <summary>
    /// A point in time as seconds since 2000-01-01 (UTC); 0 means not set.
    /// </summary>
    public class CmTime
    {
        public uint SecondsSince01_01_2000;

        public DateTime GetDateTime()
        {
            return new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(SecondsSince01_01_2000);
        }
    }

    /// <summary>
    /// One product item of a dongle, or a firm item without product items (SetPios 0).
    /// </summary>
    public class CmBoxEntry2
    {
        public string FirmItemText = string.Empty;
        public uint SetPios;
        public uint LicenseQuantity;
        public uint FirmCode;
        public uint ProductCode;
        public uint ProductItemRef;
        public uint LingerTime;
        public uint UsagePeriodLifeTime;
        public uint UnitCounter;
        public CmTime UsagePeriodStartTime = new CmTime();
        public CmTime MaintenancePeriodStart = new CmTime();
        public CmTime MaintenancePeriodEnd = new CmTime();
        public CmTime ExpirationTime = new CmTime();
        public CmTime ActivationTime = new CmTime();
    }

    /// <summary>
    /// The result of a remote update for one firm item; Result 0 is success.
    /// </summary>
    public class CmFas
    {
        public uint ItemType;
        public uint FirmCode;
        public ushort Mask;
        public uint Serial;
        public uint Result;
    }

    public class CmInternalEntryInfo
    {
        public uint FirmItemReference;
        public uint FirmItemType;
        public uint FirmUpdateCounter;
    }

    public class CmProgramUpdateFirmItem
    {
        [Flags]
        public enum Option
        {
            NAME = 1,
        }

        public uint FirmItemReference;
        public Option Ctrl;
        public string Text = string.Empty;
    }

    public class CmCreateItem
    {
        public uint FirmCode;
        public uint FirmItemType;
        public uint FirmUpdateCounter;
    }

    /// <summary>
    /// Dynamic data of a product item (text, protected data, coli), told apart by Ctrl.
    /// </summary>
    public class CmEntryData
    {
        public uint Ctrl;
        public byte[] Data = new byte[0];
        public uint DataLen;
    }
}
