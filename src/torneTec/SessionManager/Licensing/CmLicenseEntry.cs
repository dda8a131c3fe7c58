using CodeMeter;
using System;
using System.Text;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// Represents an entry/license in a torneTec container.
    /// </summary>
    class CmLicenseEntry
    {
        #region private member fields.

        /// <summary>
        /// Wraps one CodeMeter box entry of a container. Static values are read from the wrapped
        /// entry on every property access, while the dynamic data below is read once in the
        /// constructor and never refreshed.
        /// </summary>
        private CmBoxEntry2 wrappedEntry;

        // The following member fields are used for storing information about the dynamic data of the license.
        private bool dynamicProtectedDataDefined = false;
        /// <summary>
        /// Each Defined flag turns true only when a matching dynamic entry was found; otherwise the
        /// value field stays null, so check the flag before reading the value.
        /// </summary>
        private byte[] dynamicProtectedData = null;

        private bool dynamicTextDefined = false;
        private string dynamicText = null;

        private bool dynamicColiDefined = false;
        private string dynamicColi = null;

        private CmContainer container = null;

        #endregion

        #region Ctor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">The container holding the license entry.</param>
        /// <param name="entry">The wrapped license entry.</param>
        internal CmLicenseEntry(CmContainer container, CmBoxEntry2 entry)
        {
            // Store input argument.
            this.container = container;
            // Both fields must be set before CollectDynamicData runs, because it reads the serial
            // number, box mask and server name from the container and the codes from the entry.
            this.wrappedEntry = entry;

            // Collect dynamic data of the license.
            CollectDynamicData();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Collects the dynamic data of the license.
        /// </summary>
        private void CollectDynamicData()
        {
            // Any failure is logged and swallowed, so the constructor never throws; fields not yet
            // reached keep their defaults and their Defined flags stay false.
            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method " +
                    "tornetec.SessionManager.Licensing.CmLicenseEntry.CollectDynamicData: Start.");

                // Access the license entry and get the dynamic data.
                var api = new CodeMeter.Api();
                CmAccess2 accessMode = new CmAccess2();
                accessMode.Ctrl |= CmAccess.Option.UserLimit;
                accessMode.Ctrl |= CmAccess.Option.Force;
                // Pinning serial number, box mask and server name makes the access open this entry
                // on this container, not an entry with the same codes on another container.
                accessMode.ProductItemReference = wrappedEntry.ProductItemRef;
                accessMode.SerialNumber = container.WrappedItem.SerialNumber;
                accessMode.BoxMask = container.WrappedItem.BoxMask;
                accessMode.FirmCode = wrappedEntry.FirmCode;
                accessMode.ProductCode = wrappedEntry.ProductCode;
                accessMode.Servername = container.WrappedItem.ServerName;

                HCMSysEntry handle;
                // A local container is opened locally; any other goes over the LAN to the
                // container's server name.
                if (container.Location == CmContainerLocation.Local)
                {
                    handle = api.CmAccess2(CmAccessOption.Local, accessMode);
                }
                else
                {
                    handle = api.CmAccess2(CmAccessOption.Lan, accessMode);
                }

                // A null handle leaves all dynamic data undefined.
                if (handle == null)
                {
                    SessionManagerLogging.WriteInfoLogEntry("Method " +
                        "tornetec.SessionManager.Licensing.CmLicenseEntry.CollectDynamicData: No dynamic data found.");
                }
                else
                {
                    // Get CmEntryData.
                    var entryData = api.CmGetInfo(handle, CmGetInfoOption.EntryData) as System.Collections.Generic.IEnumerable<CmEntryData>;
                    // The info is cast with "as", so a result of another type yields null and no
                    // dynamic data is collected.
                    if (entryData != null)
                    {
                        foreach (var dynEntry in entryData)
                        {
                            // The branches are exclusive and tested in this order, so an entry
                            // matching several masks is read by the first matching branch. The
                            // coli branch compares only the upper 16 bits of Ctrl. When several
                            // entries match the same branch, the last one wins.
                            if ((dynEntry.Ctrl & 1024u) == 1024u)
                            {
                                // Text property.
                                var unicodeEncoding = new UnicodeEncoding();
                                // DataLen counts two-byte UTF-16 characters here, so a DataLen of
                                // 5 decodes 10 bytes.
                                this.dynamicText = unicodeEncoding.GetString(dynEntry.Data, 0, (int)dynEntry.DataLen * 2);
                                this.dynamicTextDefined = true;
                            }
                            else if ((dynEntry.Ctrl & 32u) == 32u)
                            {
                                // Protected data.

                                // Protected data must be reversed.
                                var protectedDataLength = dynEntry.DataLen;
                                // Only the first DataLen bytes are used, written back to front:
                                // Data {1, 2, 3, ...} with DataLen 3 gives {3, 2, 1}.
                                this.dynamicProtectedData = new byte[protectedDataLength];
                                for (uint i = 0; i < protectedDataLength; i++)
                                {
                                    this.dynamicProtectedData[i] = dynEntry.Data[protectedDataLength - 1 - i];
                                }

                                this.dynamicProtectedDataDefined = true;
                            }
                            else if (dynEntry.Ctrl >> 16 == 250u)
                            {
                                // Coli (= license identifier).
                                this.dynamicColi = System.Text.Encoding.ASCII.GetString(dynEntry.Data).Substring(0, Convert.ToInt32(dynEntry.DataLen));
                                // The coli above is the whole buffer decoded as ASCII and cut to
                                // its first DataLen characters.
                                this.dynamicColiDefined = true;
                            }
                        }
                    }
                }

                // Release the license entry again.
                api.CmRelease(handle);

                SessionManagerLogging.WriteInfoLogEntry("Method " +
                    "tornetec.SessionManager.Licensing.CmLicenseEntry.CollectDynamicData: End.");
            }
            catch (Exception exception)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method " +
                    "tornetec.SessionManager.Licensing.CmLicenseEntry.CollectDynamicData.", exception);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// This property representes the license identifier which is part of the license coli.
        /// </summary>
        /// <seealso cref="ComponentIdentifier"/>
        internal string LicenseIdentifier
        {
            get 
            { 
                if (ColiDefined)
                {
                    // The coli is split as "component|license": "A|B" yields "B". A coli without a
                    // separator or with more than one, such as "A|B|C", yields "n/a".
                    string[] parts = this.Coli.Split('|');
                    if (parts.Length == 2)
                    {
                        return parts[1];
                    }
                }
                
                return "n/a";                
             }
        }

        /// <summary>
        /// This property representes the component identifier which is part of the license coli.
        /// </summary>
        /// <seealso cref="LicenseIdentifier"/>
        internal string ComponentIdentifier
        {
            get
            {
                // Same split as LicenseIdentifier; "A|B" yields "A", anything else "n/a".
                if (ColiDefined)
                {
                    string[] parts = this.Coli.Split('|');
                    if (parts.Length == 2)
                    {
                        return parts[0];
                    }
                }

                return "n/a";
            }
        }

        /// <summary>
        /// Returns a value indicating whether the protected data is defined at the license entry.
        /// </summary>
        internal bool ProtectedDataDefined
        {
            get { return this.dynamicProtectedDataDefined; }
        }

        /// <summary>
        /// Gets the protected data of the license.
        /// </summary>
        internal byte[] ProtectedData
        {
            get { return this.dynamicProtectedData; }
        }

        /// <summary>
        /// Returns a value indicating whether the 'text' property contains any content.
        /// </summary>
        internal bool TextDefined
        {
            get { return this.dynamicTextDefined; }
        }

        /// <summary>
        /// Gets the coli (code license identification).
        /// </summary>
        internal string Coli
        {
            get { return this.dynamicColi; }
        }

        /// <summary>
        /// Returns a value indicating whether the Coli (code license identification) is defined.
        /// </summary>
        internal bool ColiDefined
        {
            get { return this.dynamicColiDefined; }
        }

        /// <summary>
        /// Gets the text property.
        /// </summary>
        internal string Text
        {
            get { return this.dynamicText; }
        }

        /// <summary>
        /// Gets the firm code.
        /// </summary>
        internal uint FirmCode
        {
            get
            {
                return wrappedEntry.FirmCode;
            }
        }

        /// <summary>
        /// Gets the firm item text.
        /// </summary>
        internal string FirmItemText
        {
            get
            {
                return wrappedEntry.FirmItemText;
            }
        }

        /// <summary>
        /// Gets the product code.
        /// </summary>
        internal uint ProductCode
        {
            get
            {
                return wrappedEntry.ProductCode;
            }
        }

        /// <summary>
        /// Gets the license quantity.
        /// </summary>
        internal uint LicenseQuantity
        {
            get
            {
                return wrappedEntry.LicenseQuantity;
            }
        }

        /// <summary>
        /// Gets the lingering time.
        /// </summary>
        internal TimeSpan LingerTime
        {
            get
            {
                // Linger time is in seconds. Convert it to a TimeSpan instance.
                return new TimeSpan(0, 0, 0, (int)wrappedEntry.LingerTime); 
            }
        }

        /// <summary>
        /// Returns a value indicating whether the usage period start time is defined.
        /// </summary>
        internal bool UsagePeriodStartTimeDefined
        {
            get
            {
                // Zero seconds since 2000 stands for an unset start time; UsagePeriodStartTime
                // does not check this itself.
                return wrappedEntry.UsagePeriodStartTime.SecondsSince01_01_2000 != 0;
            }
        }

        /// <summary>
        /// Gets the usage period start time.
        /// </summary>
        internal DateTime UsagePeriodStartTime
        {
            get
            {
                return wrappedEntry.UsagePeriodStartTime.GetDateTime();
            }
        }

        /// <summary>
        /// Returns a value indicating whether the usage period end time is defined.
        /// </summary>
        internal bool UsagePeriodEndTimeDefined
        {
            get
            {
                // An end time needs both a non-zero lifetime and a set start time.
                return this.UsagePeriodDefined && this.UsagePeriodStartTimeDefined;
            }
        }

        /// <summary>
        /// Gets the usage period end time.
        /// </summary>
        internal DateTime UsagePeriodEndTime
        {
            get
            {
                // A start of 10:00 with a lifetime of 3600 seconds gives 11:00; with a lifetime of
                // 0 the start time itself is returned.
                DateTime endTime = this.UsagePeriodStartTime;

                if (wrappedEntry.UsagePeriodLifeTime > 0)
                {
                    // Convert uint to TimeSpan.
                    TimeSpan usagePeriod = new TimeSpan(0, 0, 0, (int)wrappedEntry.UsagePeriodLifeTime);
                    endTime = endTime.Add(usagePeriod);
                }
            
                return endTime;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the usage period is defined (= if entry contains any usage period information).
        /// </summary>
        internal bool UsagePeriodDefined
        {
            get
            {
                return wrappedEntry.UsagePeriodLifeTime != 0;
            }
        }

        /// <summary>
        /// Gets the usage period. Returns 'new TimeSpan(0, 0, 0, 0)' if the usage period is not defined.
        /// </summary>
        internal TimeSpan UsagePeriod
        {
            get
            {
                if (wrappedEntry.UsagePeriodLifeTime > 0)
                {
                    // Convert uint to TimeSpan.
                    TimeSpan usagePeriod = new TimeSpan(0, 0, 0, (int)wrappedEntry.UsagePeriodLifeTime);
                    return usagePeriod;
                }
                else
                {
                    return new TimeSpan(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Gets the unit counter.
        /// </summary>
        internal uint UnitCounter
        {
            get
            {
                return wrappedEntry.UnitCounter;
            }
        }

        /// <summary>
        /// Gets the maintenance period start.
        /// </summary>
        internal DateTime MaintenancePeriodStart
        {
            get
            {
                return wrappedEntry.MaintenancePeriodStart.GetDateTime();
            }
        }

        /// <summary>
        /// Gets the maintenance period end.
        /// </summary>
        internal DateTime MaintenancePeriodEnd
        {
            get
            {
                return wrappedEntry.MaintenancePeriodEnd.GetDateTime();
            }
        }

        /// <summary>
        /// Indicates whether the expiration time is defined.
        /// </summary>
        /// <seealso cref="ExpirationTime"/>
        internal bool ExpirationTimeDefined
        {
            get
            {
                // Zero seconds since 2000 means no expiration time; ExpirationTime converts the
                // raw value regardless, so check this first.
                return wrappedEntry.ExpirationTime.SecondsSince01_01_2000 != 0;
            }
        }

        /// <summary>
        /// Gets the expiration time of the license entry.
        /// </summary>
        /// <remarks>
        /// Use "ExpirationTimeDefined" to find out whether this property is defined.
        /// </remarks>
        /// <seealso cref="ExpirationTimeDefined"/>
        internal DateTime ExpirationTime
        {
            get
            {
                return wrappedEntry.ExpirationTime.GetDateTime();
            }
        }

        /// <summary>
        /// Indicates whether the activation time is defined.
        /// </summary>
        /// <seealso cref="ActivationTime"/>
        internal bool ActivationTimeDefined
        {
            get
            {
                // Zero seconds since 2000 means no activation time; ActivationTime does not check
                // this.
                return wrappedEntry.ActivationTime.SecondsSince01_01_2000 != 0;
            }
        }

        /// <summary>
        /// Gets the activation time of the license entry.
        /// </summary>
        /// <remarks>
        /// Use "ActivationTimeDefined" to find out whether this property is defined.
        /// </remarks>
        /// <seealso cref="ActivationTimeDefined"/>
        internal DateTime ActivationTime
        {
            get
            {
                return wrappedEntry.ActivationTime.GetDateTime();
            }
        }

        #endregion
    }
}
