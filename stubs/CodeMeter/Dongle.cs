// Stand-in's own types: a dongle as the containers file, a remote context and a remote update
// write it. Not part of the CodeMeter API. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CodeMeter
{
    /// <summary>
    /// A dongle: box mask and serial, with its firm items.
    /// </summary>
    public class Dongle
    {
        public ushort Mask;
        public uint Serial;
        public List<FirmItem> FirmItems = new List<FirmItem>();

        /// <summary>
        /// The serial as mask-serial, e.g. "2-1234567".
        /// </summary>
        public string SerialText
        {
            get { return Mask.ToString(CultureInfo.InvariantCulture) + "-" + Serial.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Reads a dongle from an element whose name is <paramref name="name"/>; anything else throws.
        /// </summary>
        public static Dongle FromXml(XElement element, string name)
        {
            if (element.Name != name)
            {
                throw new FormatException("Expected <" + name + ">, found <" + element.Name + ">.");
            }

            return new Dongle
            {
                Mask = (ushort)Number(element, "Mask"),
                Serial = Number(element, "Serial"),
                FirmItems = element.Elements("FirmItem").Select(firmItem => new FirmItem
                {
                    FirmCode = Number(firmItem, "FirmCode"),
                    Text = (string)firmItem.Attribute("Text") ?? string.Empty,
                    UpdateCounter = Number(firmItem, "UpdateCounter", 0),
                    ProductItems = firmItem.Elements("ProductItem").Select(productItem => new ProductItem
                    {
                        ProductCode = Number(productItem, "ProductCode"),
                        Quantity = Number(productItem, "Quantity", 1),
                        EntryData = productItem.Elements("EntryData").Select(entryData =>
                        {
                            byte[] data = Convert.FromBase64String((string)entryData.Attribute("Data") ?? string.Empty);
                            return new CmEntryData { Ctrl = Number(entryData, "Ctrl"), Data = data, DataLen = Number(entryData, "DataLen", (uint)data.Length) };
                        }).ToList(),
                    }).ToList(),
                }).ToList(),
            };
        }

        public XElement ToXml(string name)
        {
            return new XElement(name,
                new XAttribute("Mask", Mask),
                new XAttribute("Serial", Serial),
                FirmItems.Select(firmItem => new XElement("FirmItem",
                    new XAttribute("FirmCode", firmItem.FirmCode),
                    new XAttribute("Text", firmItem.Text),
                    new XAttribute("UpdateCounter", firmItem.UpdateCounter),
                    firmItem.ProductItems.Select(productItem => new XElement("ProductItem",
                        new XAttribute("ProductCode", productItem.ProductCode),
                        new XAttribute("Quantity", productItem.Quantity),
                        productItem.EntryData.Select(entryData => new XElement("EntryData",
                            new XAttribute("Ctrl", entryData.Ctrl),
                            new XAttribute("Data", Convert.ToBase64String(entryData.Data)),
                            new XAttribute("DataLen", entryData.DataLen))))))));
        }

        private static uint Number(XElement element, string attribute, uint? defaultValue = null)
        {
            XAttribute value = element.Attribute(attribute);
            if (value == null && defaultValue.HasValue)
            {
                return defaultValue.Value;
            }

            if (value == null)
            {
                throw new FormatException("<" + element.Name + "> has no " + attribute + ".");
            }

            return uint.Parse(value.Value, CultureInfo.InvariantCulture);
        }
    }

    public class FirmItem
    {
        public uint FirmCode;
        public string Text = string.Empty;
        public uint UpdateCounter;
        public List<ProductItem> ProductItems = new List<ProductItem>();
    }

    public class ProductItem
    {
        public uint ProductCode;
        public uint Quantity = 1;
        public List<CmEntryData> EntryData = new List<CmEntryData>();
    }

    /// <summary>
    /// The file of dongles named by the environment variable CODEMETER_CONTAINERS:
    /// &lt;Dongles&gt; holding &lt;Dongle&gt; elements.
    /// </summary>
    public static class DongleFile
    {
        public const string PathVariable = "CODEMETER_CONTAINERS";

        public static string Path
        {
            get { return Environment.GetEnvironmentVariable(PathVariable); }
        }

        public static List<Dongle> Load()
        {
            if (string.IsNullOrEmpty(Path))
            {
                throw new IOException("No CodeMeter dongles: the environment variable " + PathVariable + " names no dongle file.");
            }

            if (!File.Exists(Path))
            {
                throw new IOException("No CodeMeter dongles: the dongle file '" + Path + "' does not exist.");
            }

            return XDocument.Load(Path).Root.Elements("Dongle").Select(dongle => Dongle.FromXml(dongle, "Dongle")).ToList();
        }

        public static void Save(List<Dongle> dongles)
        {
            new XDocument(new XElement("Dongles", dongles.Select(dongle => dongle.ToXml("Dongle")))).Save(Path);
        }
    }
}
