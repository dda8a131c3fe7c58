// Stand-in for the CodeMeter runtime's .NET API (class Api), written from the project's calls. It
// works on the dongles of the file named by CODEMETER_CONTAINERS (see DongleFile), read anew on
// every call and written back after every change. There is no network server. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace CodeMeter
{
    /// <summary>
    /// Every call reads the dongle list anew and finds a dongle by mask and serial. Failures record
    /// their text through Fail, which CmGetLastErrorText returns, and give null, false or an empty
    /// array. A handle holds only the mask, the serial and a product item reference. Only
    /// CmExecuteRemoteUpdate and CmProgram write the file. A sequence from CmCreateSequence carries
    /// the firm item's update counter, and CmProgram refuses it once that counter has changed.
    /// </summary>
    public class Api
    {
        /// <summary>
        /// The one kind of firm item this stand-in knows.
        /// </summary>
        private const uint FirmItemType = 1;

        private string lastErrorText = string.Empty;

        public HCMSysEntry CmAccess2(CmAccessOption accessOption, CmAccess2 access)
        {
            if (accessOption != CmAccessOption.CM_ACCESS_LOCAL)
            {
                return Fail<HCMSysEntry>("No CodeMeter network server is reachable" + (string.IsNullOrEmpty(access.Servername) ? "." : ": '" + access.Servername + "'."));
            }

            List<Dongle> dongles = Load();
            if (dongles == null)
            {
                return null;
            }

            // Without a serial the handle stands for all local dongles.
            if (access.SerialNumber == 0)
            {
                return new HCMSysEntry(0, 0, 0);
            }

            Dongle dongle = Find(dongles, access.BoxMask, access.SerialNumber);
            if (dongle == null)
            {
                return null;
            }

            uint productItemReference = 0;
            if (access.ProductItemReference != 0 || access.ProductCode != 0)
            {
                var found = ProductItems(dongle).FirstOrDefault(item => access.ProductItemReference != 0
                    ? item.Reference == access.ProductItemReference
                    : item.FirmItem.FirmCode == access.FirmCode && item.ProductItem.ProductCode == access.ProductCode);
                if (found == null)
                {
                    return Fail<HCMSysEntry>("The dongle " + dongle.SerialText + " has no such product item (firm code " + access.FirmCode + ", product code " + access.ProductCode + ").");
                }

                productItemReference = found.Reference;
            }

            return new HCMSysEntry(dongle.Mask, dongle.Serial, productItemReference);
        }

        /// <summary>
        /// Nothing is released here: this only reports whether a handle was given, while the
        /// CodeMeter runtime frees the access that the handle stands for.
        /// </summary>
        public bool CmRelease(HCMSysEntry handle)
        {
            return handle != null;
        }

        public string CmGetLastErrorText()
        {
            return lastErrorText;
        }

        /// <summary>
        /// Dongles only: this machine has no CmActLicense containers.
        /// </summary>
        public CmBoxInfo[] CmGetBoxes(HCMSysEntry handle, CmGetBoxesOption option)
        {
            List<Dongle> dongles = Load();
            if (handle == null || dongles == null || option != CmGetBoxesOption.CM_GBX_FIRM_NONE)
            {
                return new CmBoxInfo[0];
            }

            return dongles.Select(dongle => new CmBoxInfo { BoxMask = dongle.Mask, SerialNumber = dongle.Serial }).ToArray();
        }

        /// <summary>
        /// The option is ignored and the list is always empty, unlike the CodeMeter runtime, which
        /// lists the servers it finds on the network.
        /// </summary>
        public string[] CmGetServers(CmGetServersOption option)
        {
            return new string[0];
        }

        /// <summary>
        /// One entry per product item of the dongle's firm items with this firm code (0: all); a
        /// firm item without product items gives one entry with SetPios 0. Null when there
        /// are none.
        /// </summary>
        public CmBoxEntry2[] CmGetBoxContents2(HCMSysEntry handle, CmGetBoxContentsOption option, uint firmCode, CmBoxInfo box)
        {
            Dongle dongle = Load(box.BoxMask, box.SerialNumber);
            if (handle == null || dongle == null)
            {
                return new CmBoxEntry2[0];
            }

            var entries = new List<CmBoxEntry2>();
            var productItems = ProductItems(dongle);
            foreach (FirmItem firmItem in dongle.FirmItems.Where(item => firmCode == 0 || item.FirmCode == firmCode))
            {
                if (firmItem.ProductItems.Count == 0)
                {
                    entries.Add(new CmBoxEntry2 { FirmCode = firmItem.FirmCode, FirmItemText = firmItem.Text });
                }

                foreach (var item in productItems.Where(item => item.FirmItem == firmItem))
                {
                    entries.Add(new CmBoxEntry2
                    {
                        FirmCode = firmItem.FirmCode,
                        FirmItemText = firmItem.Text,
                        ProductCode = item.ProductItem.ProductCode,
                        LicenseQuantity = item.ProductItem.Quantity,
                        ProductItemRef = item.Reference,
                        // The product code and each entry data are options set on the item.
                        SetPios = 1 + (uint)item.ProductItem.EntryData.Count,
                    });
                }
            }

            // No entries is an error: no array is returned, as the callers' null checks expect.
            return entries.Count > 0 ? entries.ToArray() : Fail<CmBoxEntry2[]>("The dongle " + dongle.SerialText + " has no entries for firm code " + firmCode + ".");
        }

        /// <summary>
        /// The context of the handle's dongle: its mask, serial and firm items with these firm codes.
        /// </summary>
        public bool CmGetRemoteContextBuffer(HCMSysEntry handle, CmGetContextFileOption option, uint[] firmCodes, out string context)
        {
            context = string.Empty;
            Dongle dongle = Load(handle);
            if (dongle == null)
            {
                return false;
            }

            dongle.FirmItems.RemoveAll(firmItem => firmCodes == null || !firmCodes.Contains(firmItem.FirmCode));
            context = dongle.ToXml("RemoteContext").ToString();
            return true;
        }

        /// <summary>
        /// Applies a &lt;RemoteUpdate&gt; to the handle's dongle: each firm item in it gets the
        /// listed product items (none: all are removed), and is created if it is missing.
        /// </summary>
        public bool CmExecuteRemoteUpdate(HCMSysEntry handle, CmExecuteRemoteUpdateOption option, string update, object reserved, out CmFas[] results)
        {
            results = new CmFas[0];
            List<Dongle> dongles = Load();
            Dongle dongle = (handle == null || dongles == null) ? null : Find(dongles, handle.BoxMask, handle.SerialNumber);
            if (dongle == null)
            {
                return false;
            }

            Dongle updateDongle;
            try
            {
                updateDongle = Dongle.FromXml(XElement.Parse(update), "RemoteUpdate");
            }
            catch (Exception ex)
            {
                return Fail<bool>("The remote update can't be read: " + ex.Message);
            }

            if (updateDongle.Mask != dongle.Mask || updateDongle.Serial != dongle.Serial)
            {
                return Fail<bool>("The remote update is for the dongle " + updateDongle.SerialText + ", not for " + dongle.SerialText + ".");
            }

            var changed = new List<CmFas>();
            foreach (FirmItem updateItem in updateDongle.FirmItems)
            {
                FirmItem firmItem = dongle.FirmItems.FirstOrDefault(item => item.FirmCode == updateItem.FirmCode);
                if (firmItem == null)
                {
                    firmItem = new FirmItem { FirmCode = updateItem.FirmCode };
                    dongle.FirmItems.Add(firmItem);
                }

                firmItem.ProductItems = updateItem.ProductItems;
                firmItem.UpdateCounter++;
                changed.Add(new CmFas { ItemType = FirmItemType, FirmCode = firmItem.FirmCode, Mask = dongle.Mask, Serial = dongle.Serial });
            }

            DongleFile.Save(dongles);
            results = changed.ToArray();
            return true;
        }

        /// <summary>
        /// CM_GET_INFO_FIRM_LIST: CmInternalEntryInfo[] of the handle's dongle. EntryData: the
        /// CmEntryData of the product item the handle was opened for.
        /// </summary>
        public object CmGetInfo(HCMSysEntry handle, CmGetInfoOption option)
        {
            Dongle dongle = Load(handle);
            if (dongle == null)
            {
                return null;
            }

            if (option == CmGetInfoOption.CM_GET_INFO_FIRM_LIST)
            {
                return dongle.FirmItems.Select((firmItem, index) => new CmInternalEntryInfo
                {
                    FirmItemReference = (uint)index + 1,
                    FirmItemType = FirmItemType,
                    FirmUpdateCounter = firmItem.UpdateCounter,
                }).ToArray();
            }

            var found = ProductItems(dongle).FirstOrDefault(item => item.Reference == handle.ProductItemReference);
            if (found == null)
            {
                return Fail<object>("The handle was not opened for a product item.");
            }

            return found.ProductItem.EntryData;
        }

        /// <summary>
        /// A programming sequence that renames a firm item, valid only while its update counter is
        /// unchanged.
        /// </summary>
        public object CmCreateSequence(HCMSysEntry handle, GlobalProgrammingOption option, ref CmCreateItem createItem, CmProgramUpdateFirmItem updateFirmItem)
        {
            if (handle == null || (updateFirmItem.Ctrl & CmProgramUpdateFirmItem.Option.NAME) == 0)
            {
                return Fail<object>("Only a new name can be programmed.");
            }

            XElement sequence = new XElement("ProgramSequence",
                new XAttribute("Mask", handle.BoxMask),
                new XAttribute("Serial", handle.SerialNumber),
                new XAttribute("FirmItemReference", updateFirmItem.FirmItemReference),
                new XAttribute("UpdateCounter", createItem.FirmUpdateCounter),
                new XAttribute("Text", updateFirmItem.Text ?? string.Empty));
            // The sequence is plain UTF-8 XML that CmProgram parses back, whereas a sequence from
            // the CodeMeter runtime is not readable text.
            return Encoding.UTF8.GetBytes(sequence.ToString());
        }

        public bool CmProgram(HCMSysEntry handle, GlobalProgrammingOption option, byte[] sequence)
        {
            List<Dongle> dongles = Load();
            Dongle dongle = (handle == null || dongles == null) ? null : Find(dongles, handle.BoxMask, handle.SerialNumber);
            if (dongle == null || sequence == null)
            {
                return false;
            }

            XElement program = XElement.Parse(Encoding.UTF8.GetString(sequence));
            int index = (int)program.Attribute("FirmItemReference") - 1;
            if ((uint)program.Attribute("Mask") != dongle.Mask || (uint)program.Attribute("Serial") != dongle.Serial
                || index < 0 || index >= dongle.FirmItems.Count)
            {
                return Fail<bool>("The programming sequence is not for a firm item of the dongle " + dongle.SerialText + ".");
            }

            FirmItem firmItem = dongle.FirmItems[index];
            if ((uint)program.Attribute("UpdateCounter") != firmItem.UpdateCounter)
            {
                return Fail<bool>("The programming sequence is stale: the firm item's update counter is now " + firmItem.UpdateCounter + ".");
            }

            firmItem.Text = (string)program.Attribute("Text");
            firmItem.UpdateCounter++;
            DongleFile.Save(dongles);
            return true;
        }

        private List<Dongle> Load()
        {
            try
            {
                return DongleFile.Load();
            }
            catch (Exception ex)
            {
                return Fail<List<Dongle>>(ex.Message);
            }
        }

        private Dongle Load(HCMSysEntry handle)
        {
            return handle == null ? Fail<Dongle>("No handle.") : Load(handle.BoxMask, handle.SerialNumber);
        }

        private Dongle Load(ushort mask, uint serial)
        {
            List<Dongle> dongles = Load();
            return dongles == null ? null : Find(dongles, mask, serial);
        }

        private Dongle Find(List<Dongle> dongles, ushort mask, uint serial)
        {
            return dongles.FirstOrDefault(dongle => dongle.Mask == mask && dongle.Serial == serial)
                ?? Fail<Dongle>("There is no dongle " + mask + "-" + serial + ".");
        }

        /// <summary>
        /// The dongle's product items with their references, numbered from 1 in file order.
        /// </summary>
        private static List<ProductItemReference> ProductItems(Dongle dongle)
        {
            return dongle.FirmItems
                .SelectMany(firmItem => firmItem.ProductItems.Select(productItem => new { firmItem, productItem }))
                .Select((item, index) => new ProductItemReference { Reference = (uint)index + 1, FirmItem = item.firmItem, ProductItem = item.productItem })
                .ToList();
        }

        private T Fail<T>(string errorText)
        {
            lastErrorText = errorText;
            return default(T);
        }

        private class ProductItemReference
        {
            internal uint Reference;
            internal FirmItem FirmItem;
            internal ProductItem ProductItem;
        }
    }
}
