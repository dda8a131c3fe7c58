/*
 * Wraps one CodeMeter container, either a dongle or an act container, reached locally or over the
 * LAN, and keeps a bindable view of its name and license entries. Initialize opens a CodeMeter
 * handle to the container, reads its contents, and fills the name and the license collection. The
 * constructor calls Initialize, and so does Refresh after it has found the container again by
 * serial through GetContainers. GetContainers and its four static wrappers list containers locally
 * or per LAN server, tagging each result with a type and a location. The remote context, remote
 * update and rename methods open their own local handle by box mask and serial, and the update and
 * rename paths call Refresh afterwards so observers learn of the new state.
 */
using CodeMeter;
using torneTec.SessionManager.Licensing.Gateway;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// This class is a wrapper for a CodeMeter container described by a CmContainerInfo object.
    /// </summary>
    internal class CmContainer : INotifyPropertyChanged
    {
        #region Instance Data

        /// <summary>
        /// The container description this object wraps; Refresh replaces it with a newly found one,
        /// so Type, Location and ServerName read through to whichever description was found last.
        /// </summary>
        private CmContainerInfo wrappedItem;
        /// <summary>
        /// Firm codes that restrict which licenses Initialize reads; empty means no restriction and
        /// a single query with firm code 0. Filled only by the constructor, by copying the caller's
        /// elements.
        /// </summary>
        private List<uint> firmCodeFilter = new List<uint>();
        /// <summary>
        /// The same collection instance is kept for the object's lifetime; Initialize clears and
        /// refills it instead of replacing it, so anything bound to LicenseEntries keeps seeing
        /// changes through the collection's own notifications.
        /// </summary>
        private ObservableCollection<CmLicenseEntry> licenseEntries = new ObservableCollection<CmLicenseEntry>();
        /// <summary>
        /// Container name as read by Initialize from the first box entry; stays empty when access
        /// fails or the container returns no entries.
        /// </summary>
        private string name = string.Empty;

        #endregion


        #region Constructor

        /// <summary>
        /// Reads the container immediately, so a new instance already has its name and license
        /// entries, or empty ones if CodeMeter access failed, since Initialize logs and swallows
        /// errors.
        /// </summary>
        internal CmContainer(CmContainerInfo containerInfo, List<uint> firmCodes)
        {
            wrappedItem = containerInfo;
            // A null or empty list leaves the filter empty, which makes Initialize read all
            // licenses rather than none.
            if (firmCodes != null && firmCodes.Count > 0)
            {
                firmCodeFilter.AddRange(firmCodes);
            }
            Initialize();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Formatted by an extension method from the wrapped info; ToString returns the same text.
        /// </summary>
        internal string SerialNumber
        {
            get { return ExtensionMethods.SerialNumber(wrappedItem); }
        }

        internal string Name
        {
            get { return name; }            
        }

        internal CmContainerType Type
        {
            get { return wrappedItem.Type; }
        }

        internal CmContainerLocation Location
        {
            get { return wrappedItem.Location; }
        }

        internal string ServerName
        {
            get { return wrappedItem.ServerName; }
        }

        /// <summary>
        /// Exposes the current description, which changes after a successful Refresh.
        /// </summary>
        internal CmContainerInfo WrappedItem
        {
            get { return wrappedItem; }
        }

        /// <summary>
        /// Only entries with at least one set PIO are present; for LAN containers, entries with a
        /// license quantity of 0 are also left out (see Initialize).
        /// </summary>
        internal ObservableCollection<CmLicenseEntry> LicenseEntries
        {
            get { return licenseEntries; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the information about the specified container. 
        /// </summary>
        /// <param name="newSerial"> Optional. If 0 then the Api instance will refresh the old information for the serial stored within the wrappedItem property. 
        /// Otherwise the new information of the container with the new serial will used.</param>
        internal void Refresh(uint newSerial = 0)
        {
            // Every exception is logged and swallowed, so callers such as SetName and
            // SetRemoteUpdateBuffer cannot tell from Refresh whether it succeeded.
            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.Refresh: Start. (SerialNumber=" + SerialNumber + ").");

                if (newSerial != 0)
                {
                    SessionManagerLogging.WriteInfoLogEntry("A CmContainer with this specified serial will be used for initialization: '" + newSerial + "'.");
                }

                // The search uses the same kind and location as the current container: a dongle is
                // searched with CM_GBX_FIRM_NONE and anything else with CM_GBX_FIRM_ACT; a local
                // container uses local access and anything else searches all LAN servers.
                CmGetBoxesOption option = Type == CmContainerType.Dongle ? CmGetBoxesOption.CM_GBX_FIRM_NONE : CmGetBoxesOption.CM_GBX_FIRM_ACT;
                CmAccessOption accessOption = Location == CmContainerLocation.Local ? CmAccessOption.CM_ACCESS_LOCAL : CmAccessOption.CM_ACCESS_RMTANY;
                // The list may be partial or empty if enumeration failed; a missing serial then
                // leads to the not-found branch below.
                List<CmContainerInfo> searchResults = GetContainers(option, accessOption);

                CmContainerInfo info = null;
                // Takes the first result whose serial matches; only the serial number is compared,
                // not the box mask. With newSerial 0 the current serial is looked up; with
                // newSerial 200 the container with serial 200 is taken, which lets
                // SetRemoteUpdateBuffer follow a container whose serial changed.
                foreach (CmContainerInfo foundInfo in searchResults)
                {
                    if ((newSerial == 0 && foundInfo.SerialNumber == wrappedItem.SerialNumber) || foundInfo.SerialNumber == newSerial)
                    {
                        info = foundInfo;
                        break;
                    }
                }

                // When nothing matches, the old description, name and entries stay as they are and
                // no PropertyChanged is raised.
                if (info == null)
                {
                    SessionManagerLogging.WriteErrorLogEntry("An error occurred at method tornetec.SessionManager.Licensing.CmContainer.Refresh: Could not get a CmBoxInfo to update this CmContainer. CmContainer will keep its former information for the wrapped CmBoxInfo.");
                }
                else
                {
                    // The description must be swapped before Initialize, because Initialize reads
                    // the server name, location, mask and box info from wrappedItem.
                    wrappedItem = info;

                    Initialize();

                    // An empty property name tells INotifyPropertyChanged listeners that every
                    // property of this object may have changed.
                    OnPropertyChanged(string.Empty);
                }

                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.Refresh: End. (SerialNumber=" + SerialNumber + ").");
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.CmContainer.Refresh.", ex);
            }
        }

        /// <summary>
        /// Rebuilds name and licenseEntries from the container described by wrappedItem. It opens
        /// one CodeMeter handle to the container's server and reads the first box entry for the
        /// name. It then reads license entries, either once with firm code 0 or once per filtered
        /// firm code, keeps those that pass the PIO and quantity checks, and releases the handle.
        /// Errors are logged and swallowed, leaving whatever state had been reached.
        /// </summary>
        private void Initialize()
        {
            try
            {
                string wrappedInstanceInfo = "Serial of wrapped CmContainer: " + wrappedItem.BoxMask + "-" + wrappedItem.SerialNumber;
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.Initialize: Start. " + wrappedInstanceInfo);

                // Clearing first means a failed access leaves an empty name and no entries rather
                // than data from the previous container.
                licenseEntries.Clear();
                name = string.Empty;

                // Find the relevant licenses for licensing.
                Api codeMeter = new CodeMeter.Api();

                // Create access structure with the correct settings
                CmAccess2 cmAccess2 = new CmAccess2();
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_LOG_ERROR;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_PUSH_LICENSE_CONTEXT;
                // The access goes to the server recorded in the description; for local containers
                // this is the value CmContainerInfo holds, an empty string by default.
                cmAccess2.Servername = wrappedItem.ServerName;

                // Request access to one dongle
                HCMSysEntry cmHandle = (Location == CmContainerLocation.Local ? codeMeter.CmAccess2(CmAccessOption.CM_ACCESS_LOCAL, cmAccess2) : codeMeter.CmAccess2(CmAccessOption.CM_ACCESS_RMTANY, cmAccess2));
                // Check if the access was successful
                if (cmHandle != null)
                {
                    // This first query uses firm code 0 and serves only to read the container name
                    // from the first returned entry.
                    CmGetBoxContentsOption cmGetBoxContentsOption = CmGetBoxContentsOption.CM_GRC_ITEMSCAN_LICENSE | CmGetBoxContentsOption.CM_GRC_ITEMSCAN_STATUS;
                    // Get the firm item name of the container.
                    CmBoxEntry2[] boxEntries = codeMeter.CmGetBoxContents2(cmHandle, cmGetBoxContentsOption, 0, wrappedItem.WrappedItem);
                    if (boxEntries != null && boxEntries.Length > 0)
                    {
                        name = boxEntries[0].FirmItemText;
                    }

                    // Get licensing information.
                    bool useFilter = firmCodeFilter.Count > 0;
                    // Without a filter, only license items are scanned; with a filter, status
                    // scanning is added as well.
                    CmGetBoxContentsOption option = CmGetBoxContentsOption.CM_GRC_ITEMSCAN_LICENSE;
                    if (useFilter)
                    {
                        option |= CmGetBoxContentsOption.CM_GRC_ITEMSCAN_STATUS;
                    }

                    List<CmBoxEntry2> boxEntriesList = new List<CmBoxEntry2>();
                    if (useFilter)
                    {
                        foreach (uint firmCode in firmCodeFilter)
                        {
                            // Each firm code is queried separately and the results are
                            // concatenated; a null result is replaced by an empty array so
                            // AddRange does not throw. Two firm codes returning 3 and 0 entries
                            // give 3 entries in the list.
                            boxEntriesList.AddRange(codeMeter.CmGetBoxContents2(cmHandle, option, firmCode, wrappedItem.WrappedItem) ?? new CmBoxEntry2[0]);
                        }
                    }
                    else
                    {
                        // Without a filter, one query with firm code 0 is made; the same null
                        // guard applies.
                        boxEntriesList.AddRange(codeMeter.CmGetBoxContents2(cmHandle, option, 0, wrappedItem.WrappedItem) ?? new CmBoxEntry2[0]);
                    }

                    // Instantiate all licencing information entries.
                    foreach (CmBoxEntry2 boxEntry in boxEntriesList)
                    {
                        // Entries whose SetPios is 0 are skipped without logging.
                        if (boxEntry.SetPios > 0)
                        {
                            // A LAN entry with LicenseQuantity 0 is dropped and logged, while a
                            // local entry is kept whatever its quantity. So an entry with SetPios
                            // 1 and quantity 0 is listed on a local container but not on a LAN
                            // container.
                            if (boxEntry.LicenseQuantity > 0 || WrappedItem.Location == CmContainerLocation.Local)
                            {
                                // Each entry receives a reference to this container.
                                licenseEntries.Add(new CmLicenseEntry(this, boxEntry));
                            }
                            else
                            {
                                SessionManagerLogging.WriteInfoLogEntry("The following license on a LAN container will not be displayed because its LicenseQuantity is 0: FirmCode '" + boxEntry.FirmCode + "', ProductCode '" + boxEntry.ProductCode + "'.");
                            }
                        }
                    }

                    // The handle is released only after all queries, since every CmGetBoxContents2
                    // call above uses it.
                    codeMeter.CmRelease(cmHandle);
                }
                else
                {
                    SessionManagerLogging.WriteErrorLogEntry("An error occurred at method tornetec.SessionManager.Licensing.CmContainer.Initialize. Could not get a valid handle to the CmContainer. The CodeMeter API returned this error text: '" + codeMeter.CmGetLastErrorText() + "'.");
                }

                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.Initialize: End. " + wrappedInstanceInfo);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.CmContainer.Initialize.", ex);
            }
        }

        /// <summary>
        /// Lists containers of one kind at one location. Only the option pairs used by the four
        /// wrappers below are accepted, and any other value yields an empty list. A local search
        /// uses one handle; a LAN search asks CodeMeter for the known servers and opens a handle
        /// per server, tagging each result with that server name. On an exception the list gathered
        /// so far is returned, so callers may get partial results but never null.
        /// </summary>
        private static List<CmContainerInfo> GetContainers(CmGetBoxesOption option, CmAccessOption accessOption)
        {
            List<CmContainerInfo> searchResult = new List<CmContainerInfo>();

            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetContainers: Start.");
                SessionManagerLogging.WriteInfoLogEntry("Specified parameter: 'option'=" + option + " 'accessOption='" + accessOption);

                // CM_GBX_FIRM_ACT and CM_GBX_FIRM_NONE are the only options mapped to a container
                // type below.
                if (option != CmGetBoxesOption.CM_GBX_FIRM_ACT && option != CmGetBoxesOption.CM_GBX_FIRM_NONE)
                {
                    return searchResult;
                }

                if (accessOption != CmAccessOption.CM_ACCESS_LOCAL && accessOption != CmAccessOption.CM_ACCESS_RMTANY)
                {
                    return searchResult; 
                }

                Api codeMeter = new Api();

                // Create access structure with the correct settings
                CmAccess2 cmAccess2 = new CmAccess2();
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_LOG_ERROR;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_PUSH_LICENSE_CONTEXT;

                // CM_GBX_FIRM_NONE maps to Dongle and CM_GBX_FIRM_ACT to Act; Refresh relies on
                // this mapping in reverse when it picks the option from Type.
                CmContainerType containerType = (option == CmGetBoxesOption.CM_GBX_FIRM_NONE) ? CmContainerType.Dongle : CmContainerType.Act;

                // Request access to a local dongle.
                HCMSysEntry cmHandle;
                CmBoxInfo[] boxInfos;
                // Local access needs only one handle, and no server name is set on cmAccess2 for
                // it.
                if (accessOption == CmAccessOption.CM_ACCESS_LOCAL)
                {
                    cmHandle = codeMeter.CmAccess2(accessOption, cmAccess2);
                    // Check if the access was successful
                    if (cmHandle != null)
                    {
                        // Get information about the containers using the structure 'CmBoxInfo' with the specified firm item option.
                        boxInfos = codeMeter.CmGetBoxes(cmHandle, option);

                        // Every box found locally is tagged as Local with the default empty server
                        // name.
                        foreach (CmBoxInfo info in boxInfos)
                        {
                            searchResult.Add(new CmContainerInfo(info, containerType, CmContainerLocation.Local));
                        }

                        codeMeter.CmRelease(cmHandle);
                    }
                    else
                    {
                        SessionManagerLogging.WriteErrorLogEntry("Could not get any valid HCMSysEntry handle for local access. The CodeMeter API returned this error text: '" + codeMeter.CmGetLastErrorText() + "'.");
                    }
                }
                else if (accessOption == CmAccessOption.CM_ACCESS_RMTANY)
                {                    
                    // The server list drives the LAN search; each name is set in turn on the same
                    // CmAccess2 instance before access is requested.
                    string[] servers = codeMeter.CmGetServers(CmGetServersOption.CM_GSE_FLAG_INFO | CmGetServersOption.CM_GSE_FLAG_BOXLIST);

                    SessionManagerLogging.WriteInfoLogEntry("The following servers will be searched for CmContainers: " + servers.GetCommaSeperatedStrings());
                    foreach (string serverName in servers)
                    {
                        cmAccess2.Servername = serverName;
                        cmHandle = codeMeter.CmAccess2(accessOption, cmAccess2);
                        // A server that cannot be accessed is skipped without a log entry, and the
                        // search continues with the next one.
                        if (cmHandle != null)
                        {
                            boxInfos = codeMeter.CmGetBoxes(cmHandle, option);

                            foreach (CmBoxInfo info in boxInfos)
                            {
                                // The server name is kept so that Initialize later addresses the
                                // same server for this container.
                                CmContainerInfo containerInfo = new CmContainerInfo(info, containerType, CmContainerLocation.Lan, serverName);
                                if (!searchResult.Contains(containerInfo))
                                {
                                    searchResult.Add(containerInfo);    
                                }
                                                      
                            }

                            codeMeter.CmRelease(cmHandle);
                        }
                    }
                }

                SessionManagerLogging.WriteInfoLogEntry("Found CmContainers: " + searchResult.GetCommaSeperatedSerialNumbers());

                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetContainers: End.");
            }
            catch (Exception ex)
            {
                // Any failure during enumeration, including on a single server, ends the search;
                // containers found before it are still returned.
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.CmContainer.GetContainers. Method will return the list of containers as it currently is.", ex);
                // Just ignore and return the information we have.
            }
            return searchResult;
        }

        /// <summary>
        /// These four wrappers cover the combinations GetContainers accepts: local or LAN, dongle
        /// or act container.
        /// </summary>
        internal static List <CmContainerInfo> GetLocalDongles()
        {
            SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetLocalDongles called.");
            return GetContainers(CmGetBoxesOption.CM_GBX_FIRM_NONE, CmAccessOption.CM_ACCESS_LOCAL);
        }

        internal static List<CmContainerInfo> GetLocalActContainers()
        {
            SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetLocalActContainers called.");
            return GetContainers(CmGetBoxesOption.CM_GBX_FIRM_ACT, CmAccessOption.CM_ACCESS_LOCAL);
        }

        internal static List<CmContainerInfo> GetLanDongles()
        {
            SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetLanDongles called.");
            return GetContainers(CmGetBoxesOption.CM_GBX_FIRM_NONE, CmAccessOption.CM_ACCESS_RMTANY);
        }

        internal static List<CmContainerInfo> GetLanActContainers()
        {
            SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetLanActContainers called.");
            return GetContainers(CmGetBoxesOption.CM_GBX_FIRM_ACT, CmAccessOption.CM_ACCESS_RMTANY);
        }

        /// <summary>
        /// Produces a remote context for the given firm codes and returns it through remoteContext.
        /// Access is always local and selects this container by box mask and serial, whatever its
        /// Location. Returns Ok; CodeMeterError when no handle is obtained or the buffer call
        /// fails; or ClientError when an exception is thrown.
        /// </summary>
        internal CallResult GetRemoteContextBuffer(uint[] firmCodes, out string remoteContext)
        {
            // Set first so the out parameter holds an empty string on the failure paths.
            remoteContext = string.Empty;

            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetRemoteContextBuffer: Start.");
                
                Api codeMeter = new CodeMeter.Api();

                // Create access structure with the correct settings
                CmAccess2 cmAccess2 = new CmAccess2();
                // Mask and serial select this container; no server name is set on the access
                // structure.
                cmAccess2.BoxMask = wrappedItem.BoxMask;
                cmAccess2.SerialNumber = wrappedItem.SerialNumber;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_LOG_NOTHING;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_PUSH_LICENSE_CONTEXT;
                // Get local access for any container        
                HCMSysEntry cmHandle = codeMeter.CmAccess2(CmAccessOption.CM_ACCESS_LOCAL, cmAccess2);
                if (cmHandle != null)
                {
                    // Requested with CM_GCF_OPTION_WAIT_FOR_SYNC; the boolean result is checked
                    // only after the handle has been released.
                    bool result = codeMeter.CmGetRemoteContextBuffer(cmHandle, CmGetContextFileOption.CM_GCF_OPTION_WAIT_FOR_SYNC, firmCodes, out remoteContext);
                    // Releasing before the result check means the success branch and the failure
                    // branch both leave no handle open.
                    codeMeter.CmRelease(cmHandle);

                    if (!result)
                    {
                        SessionManagerLogging.WriteErrorLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetRemoteContextBuffer: The method call Api.CmGetRemoteContextBuffer returned an error. Method will return 'JsonReturnType.CodeMeterError'.");
                        return new CallResult(CallResultType.CodeMeterError, "Failed to generate a remote context buffer for the Code Meter container '" + SerialNumber + "'.");
                    }

                    SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetRemoteContextBuffer: End.");
                    return new CallResult(CallResultType.Ok);
                }
                else
                {
                    SessionManagerLogging.WriteErrorLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.GetRemoteContextBuffer: Failed to get a valid handle for the Code Meter container. Method will return 'JsonReturnType.CodeMeterError'. The CodeMeter API returned this error text: '" + codeMeter.CmGetLastErrorText() + "'.");
                    return new CallResult(CallResultType.CodeMeterError, "Failed to generate a remote context buffer for the Code Meter container '" + SerialNumber + "'.");
                }             
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.CmContainer.GetRemoteContextBuffer. Method will return 'JsonReturnType.ClientError'.", ex);
                return new CallResult(CallResultType.ClientError, "Failed to generate a remote context buffer for the Code Meter container '" + SerialNumber + "'.", ex);
            }
        }

        /// <summary>
        /// Applies a remote update given as XML to this container, then re-reads the container with
        /// Refresh. Returns Ok; CodeMeterError when access or the update fails; or ClientError on
        /// an exception.
        /// </summary>
        internal CallResult SetRemoteUpdateBuffer(string remoteUpdate)
        {
            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetRemoteUpdateBuffer: Start.");

                Api codeMeter = new Api();

                // Create access structure with the correct settings
                CmAccess2 cmAccess2 = new CmAccess2();
                // Addressed like GetRemoteContextBuffer, by box mask and serial with local access.
                cmAccess2.BoxMask = wrappedItem.BoxMask;
                cmAccess2.SerialNumber = wrappedItem.SerialNumber;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_LOG_NOTHING;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_PUSH_LICENSE_CONTEXT;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_LOG_ERROR;

                // Get local access for any container        
                HCMSysEntry cmHandle = codeMeter.CmAccess2(CmAccessOption.CM_ACCESS_LOCAL, cmAccess2);
                if (cmHandle != null)
                {
                    CmFas[] cmFas;
                    // CM_EXECREMOTEUPD_XML_IN marks remoteUpdate as XML input; cmFas receives
                    // per-item results, which are logged and then used to detect a serial change.
                    bool result = codeMeter.CmExecuteRemoteUpdate(cmHandle, CmExecuteRemoteUpdateOption.CM_EXECREMOTEUPD_XML_IN, remoteUpdate, null, out cmFas);
                    codeMeter.CmRelease(cmHandle);

                    // Each result item is logged with its type, firm code, mask, serial and result
                    // before any decision is made.
                    foreach (CmFas entry in cmFas)
                    {
                        SessionManagerLogging.WriteInfoLogEntry("Method Api.CmExecuteRemoteUpdate returned the following CmFas as a result: CmFas.ItemType=" + entry.ItemType +
                                                         ", CmFas.FirmCode=" + entry.FirmCode + ", CmFas.Mask=" + entry.Mask + ", CmFas.Serial=" + entry.Serial + ", CmFas.Result=" + entry.Result + ".");
                    }
                    // A single result with a different serial means this object must follow
                    // another container. For wrapped serial 100 and one result with serial 200,
                    // Refresh(200) looks up serial 200 and rewraps it. Any other count of results
                    // refreshes the current serial.
                    if (cmFas.Length == 1 && WrappedItem.SerialNumber != cmFas[0].Serial)
                    {
                        string newSerialNumber = cmFas[0].Mask + "-" + cmFas[0].Serial;
                        SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetRemoteUpdateBuffer: The serial number has changed. The new serial is '" + newSerialNumber + "'. This class instance will now be updated corresponding to this new serial.");
                        this.Refresh(cmFas[0].Serial);
                    }
                    else
                    {
                        this.Refresh();
                    }

                    // Refresh has already run at this point, so the wrapper is re-read even when
                    // the update reports failure.
                    if (!result)
                    {
                        SessionManagerLogging.WriteErrorLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetRemoteUpdateBuffer: The method call Api.CmExecuteRemoteUpdateOption returned an error. Method will return 'JsonReturnType.CodeMeterError'.");
                        return new CallResult(CallResultType.CodeMeterError, "Failed to update the Code Meter container '" + SerialNumber + "'.");
                    }
                    
                    SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetRemoteUpdateBuffer: End.");
                    return new CallResult(CallResultType.Ok);
                    
                }
                else
                {
                    SessionManagerLogging.WriteErrorLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetRemoteUpdateBuffer: Failed to get a valid handle for the Code Meter container. Method will return 'JsonReturnType.CodeMeterError'. The CodeMeter API returned this error text: '" + codeMeter.CmGetLastErrorText() + "'.");
                    return new CallResult(CallResultType.CodeMeterError, "Failed to update the Code Meter container '" + SerialNumber + "'.");
                }
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.CmContainer.SetRemoteUpdateBuffer. Method will return 'JsonReturnType.ClientError'.", ex);
                return new CallResult(CallResultType.ClientError, "Failed to update the Code Meter container '" + SerialNumber + "'.", ex);
            }
        }

        /// <summary>
        /// Renames the container by programming its firm item. It opens a local handle by mask and
        /// serial, takes the first entry of the firm list, builds a programming sequence that
        /// updates only the name, and applies it. It then calls Refresh so that Name shows the new
        /// value. Returns Ok on success and ClientError on each failure path, including exceptions.
        /// </summary>
        internal CallResult SetName(string newName)
        {
            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetName: Start.");
                SessionManagerLogging.WriteInfoLogEntry("Specified parameter: newName='" + newName + "'.");
                SessionManagerLogging.WriteInfoLogEntry("Serial number of the container: '" + SerialNumber + "'.");

                Api codeMeter = new Api();

                // Create access structure with the correct settings
                CmAccess2 cmAccess2 = new CmAccess2();
                cmAccess2.BoxMask = wrappedItem.BoxMask;
                cmAccess2.SerialNumber = wrappedItem.SerialNumber;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_LOG_NOTHING;
                cmAccess2.Ctrl |= CmAccess.Option.CM_ACCESS_PUSH_LICENSE_CONTEXT;
                cmAccess2.FirmCode = 0;
                
                // Get local access for ANY container                    
                HCMSysEntry cmHandle = codeMeter.CmAccess2(CmAccessOption.CM_ACCESS_LOCAL, cmAccess2);
                
                // Without a handle nothing has been programmed, so the old name remains.
                if (cmHandle == null)
                {
                    SessionManagerLogging.WriteErrorLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetName: Could not get a valid HCMSysEntry handle. The CodeMeter API returned this error text: '" + codeMeter.CmGetLastErrorText() + "'.");
                    return new CallResult(CallResultType.ClientError, "An error occurred while trying to set the name of the container. The name will remain unchanged.");
                }

                // Find the FirmItemReference
                CmInternalEntryInfo[] entryInfos = (CmInternalEntryInfo[])codeMeter.CmGetInfo(cmHandle, CmGetInfoOption.CM_GET_INFO_FIRM_LIST);
                // The first firm list entry supplies the firm item reference, type and update
                // counter used below; a missing or empty list ends the call before any
                // programming.
                if (entryInfos == null || entryInfos.Length < 1)
                {
                    SessionManagerLogging.WriteErrorLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetName: Could not get a valid CmInternalEntryInfo array. The CodeMeter API returned this error text: '" + codeMeter.CmGetLastErrorText() + "'.");
                    return new CallResult(CallResultType.ClientError, "An error occurred while trying to set the name of the container. The name will remain unchanged.");
                }

                // Changes the name of the container.
                CmProgramUpdateFirmItem updateFirmItem = new CmProgramUpdateFirmItem();
                // Only the name is updated (Option.NAME), on the firm item of the first firm list
                // entry.
                updateFirmItem.FirmItemReference = entryInfos[0].FirmItemReference;
                updateFirmItem.Ctrl = CmProgramUpdateFirmItem.Option.NAME;
                updateFirmItem.Text = newName;

                CmCreateItem createItem = new CmCreateItem();
                createItem.FirmCode = 0;
                // Type and update counter come from that same firm list entry, so the sequence is
                // built for that item's current state.
                createItem.FirmItemType = entryInfos[0].FirmItemType;
                createItem.FirmUpdateCounter = entryInfos[0].FirmUpdateCounter;
                
                // Build the programming sequence
                byte[] programmingSequence = (byte[])codeMeter.CmCreateSequence(cmHandle, GlobalProgrammingOption.CM_CP_OPTION_NEED_CREDIT, ref createItem, updateFirmItem);

                // The sequence is created and applied on the same handle with
                // CM_CP_OPTION_NEED_CREDIT.
                bool action = codeMeter.CmProgram(cmHandle, GlobalProgrammingOption.CM_CP_OPTION_NEED_CREDIT, programmingSequence);

                // Check if the creation was successful
                if (action)
                {
                    SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetName: Successfully applied the programming sequence to modify the name of the container.");
                    // Refresh re-reads the container so Name and observers reflect the new text;
                    // the handle is released after it.
                    this.Refresh();
                }
                else
                {
                    SessionManagerLogging.WriteErrorLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetName: An error occurred while trying to apply the programming sequence to modify the name of the container. The CodeMeter API returned this error text: '" + codeMeter.CmGetLastErrorText() + "'.");
                    codeMeter.CmRelease(cmHandle);
                    return new CallResult(CallResultType.ClientError, "An error occurred while trying to set the name of the container.");
                }

                codeMeter.CmRelease(cmHandle);

                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.SetName: End.");
                return new CallResult(CallResultType.Ok);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.CmContainer.SetName. Method will return 'JsonReturnType.ClientError'.", ex);
                return new CallResult(CallResultType.ClientError, "Failed to modify the name of the container '" + SerialNumber + "'.", ex);
            }
        }

        /// <summary>
        /// Gathers ticket objects for this container. It builds a remote context for the firm codes
        /// in Constants.FirmCodes, sends it through JsonCall to get the relevant ticket numbers,
        /// then fetches information for each ticket one by one. A failure while getting the context
        /// or the ticket list returns that step's CallResult unchanged; a failure for a single
        /// ticket only drops that ticket.
        /// </summary>
        internal CallResult FindRelevantTickets(out List<CmTicket> tickets)
        {
            // Created before anything can fail, so tickets is never null; after an exception in
            // the loop it holds the tickets gathered so far.
            tickets = new List<CmTicket>();

            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.FindRelevantTickets: Start.");

                uint[] firmCodes = Constants.FirmCodes.ToArray();
                string remoteContext;
                CallResult result = GetRemoteContextBuffer(firmCodes, out remoteContext);
                if (result.Type != CallResultType.Ok)
                {
                    SessionManagerLogging.WriteErrorLogEntry("An error occurred while trying to get a remote context buffer of the container '" + SerialNumber + "'.");                    
                    return result;
                }

                JsonCall caller = new JsonCall();
                JsonGetTicketsByContext contextResult;
                result = caller.GetRelevantTickets(remoteContext, out contextResult);
                if (result.Type != CallResultType.Ok)
                {
                    SessionManagerLogging.WriteErrorLogEntry("An error occurred while trying to get the relevant tickets for the container '" + SerialNumber + "'.");
                    return result;
                }

                // Tickets whose information cannot be fetched are skipped: with three tickets of
                // which one fails, two CmTickets are returned together with Ok.
                foreach (JsonGetTicketsByContext.Ticket tempTicket in contextResult.Result.Tickets)
                {
                    JsonGetTicketInformation information;
                    result = caller.GetTicketInformation(tempTicket.TicketNo, out information);
                    if (result.Type != CallResultType.Ok)
                    {
                        SessionManagerLogging.WriteErrorLogEntry("An error occurred while trying to get information for the ticket '" + tempTicket.TicketNo + "'. Method will go on and ignore this ticket.");
                        continue;
                    }

                    CmTicket newTicket = new CmTicket(information);
                    tickets.Add(newTicket);                    
                }

                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmContainer.FindRelevantTickets: End.");
                return new CallResult(CallResultType.Ok);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.CmContainer.FindRelevantTickets. Method will return 'JsonReturnType.ClientError'.", ex);
                return new CallResult(CallResultType.ClientError, "Failed to get the relevant tickets for the Code Meter container '" + SerialNumber + "'.", ex);
            }
        }

        /// <summary>
        /// The null check skips raising the event when nobody has subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }            
        }

        /// <summary>
        /// Returns the formatted serial number, the same text as SerialNumber.
        /// </summary>
        public override string ToString()
        {
            return SerialNumber;
        }


        /// <summary>
        /// Raised only by Refresh, with an empty property name, after a successful re-read.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}
