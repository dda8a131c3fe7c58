/*
 * Extension helpers that read CodeMeter ticket data returned by the gateway, decide which ticket
 * license is moved in a transfer, and turn that data into firm code lists, license ID lists and
 * display strings. Most ticket helpers first call GetMainLicenseForTransfer, which picks the
 * license to move by scanning the ticket's license array from its end. The Act and Dongle firm
 * code lists from Constants then filter that license's licensing systems. The container type comes
 * from a container or from the text of a remote context file. The DecodeBase64 helpers overwrite
 * Base64 fields of gateway responses in place with their decoded UTF-8 text.
 */
namespace torneTec.SessionManager.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Gateway;

    internal static class ExtensionMethods
    {
        #region CmContainerInfo

        /// <summary>
        /// Builds a culture-independent "BoxMask-SerialNumber" string; for example a box mask of 3
        /// and serial 1234567 give "3-1234567". GetCommaSeperatedSerialNumbers relies on this
        /// format.
        /// </summary>
        internal static string SerialNumber(this CmContainerInfo value)
        {
            return value.BoxMask.ToString(CultureInfo.InvariantCulture) + "-" + value.SerialNumber.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region CmTicket
        
        /// <summary>
        /// True only when the main transfer license can still be activated and at least one of its
        /// firm codes is in the list for the requested container type. Any container type other
        /// than Act or Dongle, or a ticket with no main license, yields false.
        /// </summary>
        internal static bool AppliesToActivationOnContainerType(this CmTicket value, CmContainerType containerType)
        {
            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense = GetMainLicenseForTransfer(value);
            if (jsonTicketLicense != null && jsonTicketLicense.CanBeActivated)
            {
                if (containerType == CmContainerType.Act && TargetIsAct(jsonTicketLicense))
                {
                    return true;
                }

                if (containerType == CmContainerType.Dongle && TargetIsDongle(jsonTicketLicense))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mirror of the activation check: the main license must already be activated
        /// (CanBeActivated false) and allow a return, which is the same condition CanBeDeactivated
        /// tests, before the firm codes are matched against the container type.
        /// </summary>
        internal static bool AppliesToDeactivationOnContainerType(this CmTicket value, CmContainerType containerType)
        {
            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense = GetMainLicenseForTransfer(value);
            if (jsonTicketLicense != null && !jsonTicketLicense.CanBeActivated && jsonTicketLicense.ReturnAllowed)
            {
                if (containerType == CmContainerType.Act && TargetIsAct(jsonTicketLicense))
                {
                    return true;
                }

                if (containerType == CmContainerType.Dongle && TargetIsDongle(jsonTicketLicense))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Delegates to the overload on the wrapped ticket information result, so both paths use
        /// the same last-to-first selection.
        /// </summary>
        internal static JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense GetMainLicenseForTransfer(this CmTicket value)
        {
            return GetMainLicenseForTransfer(value.WrappedItem.Result);
        }

        /// <summary>
        /// Finds the license that holds the most recent activation state, based on the last license
        /// in the array. If the last license is no longer activatable it is returned directly. It
        /// is also returned if any of its activation entries has Kind "Return". Otherwise it is
        /// still activatable with no return, and an earlier non-activatable license with the same
        /// Name is searched from the end. Returns null if there are no licenses or no such match.
        /// </summary>
        internal static JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense GetLastActivatedTicketLicense(this CmTicket value)
        {
            int ticketLicenseCount = value.WrappedItem.Result.TicketLicenseCount;
            if (ticketLicenseCount > 0)
            {
                JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicenseLast = value.WrappedItem.Result.TicketLicense[ticketLicenseCount - 1];
                if (!jsonTicketLicenseLast.CanBeActivated)
                {
                    return jsonTicketLicenseLast;
                }

                // The loop only looks for any "Return" entry, so scanning from the end just stops
                // sooner; the order does not change the result.
                int jsonActivationCount = jsonTicketLicenseLast.Activation.Length;
                if (jsonActivationCount > 0)
                {
                    for (int j = jsonActivationCount - 1; j >= 0; j--)
                    {
                        if (jsonTicketLicenseLast.Activation[j].Kind == "Return")
                        {
                            // A return exists in the last license.
                            return jsonTicketLicenseLast;
                        }
                    }
                }

                // Starts at the second-to-last license because the last one was already handled
                // above.
                for (int i = ticketLicenseCount - 2; i >= 0; i--)
                {
                    JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense = value.WrappedItem.Result.TicketLicense[i];
                    if (!jsonTicketLicense.CanBeActivated)
                    {
                        if (jsonTicketLicense.Name == jsonTicketLicenseLast.Name)
                        {
                            return jsonTicketLicense;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Combines GetLastActivatedTicketLicense with the per-license GetLastActivation, so the
        /// result is the newest "Return" or "Activation" entry of that license, or null when either
        /// step finds nothing.
        /// </summary>
        internal static JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonActivation GetLastActivation(this CmTicket value)
        {
            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense = GetLastActivatedTicketLicense(value);
            if (jsonTicketLicense != null)
            {
                return GetLastActivation(jsonTicketLicense);
            }

            return null;
        }

        /// <summary>
        /// Collects distinct firm codes from all licenses of the ticket, not only the main one,
        /// that belong to the container type described by the remote context file, in order of
        /// first appearance. For example, firm codes 10, 20 and 10 with only 10 compatible give
        /// [10].
        /// </summary>
        internal static List<uint> GetTargetFirmCodes(this CmTicket value, string remoteContextFileContent)
        {
            List<uint> targetFirmCodes = new List<uint>();

            List<uint> compatibleFirmCodes;
            // Any content without the CodeMeterAct description is treated as a dongle, so unknown
            // content falls back to the dongle firm codes.
            if (RepresentedContainerType(remoteContextFileContent) == CmContainerType.Dongle)
            {
                compatibleFirmCodes = Constants.FirmCodesDongle;
            }
            else
            {
                compatibleFirmCodes = Constants.FirmCodesAct;
            }

            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense[] jsonTicketLicenses = value.WrappedItem.Result.TicketLicense;
            foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense in jsonTicketLicenses)
            {
                JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem[] jsonTicketLicensingSystems = jsonTicketLicense.LicensingSystem;
                foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem jsonTicketLicensingSystem in jsonTicketLicensingSystems)
                {
                    uint firmCode = jsonTicketLicensingSystem.FirmCode;
                    if (!targetFirmCodes.Contains(firmCode) && compatibleFirmCodes.Contains(firmCode))
                    {
                        targetFirmCodes.Add(firmCode);
                    }
                }
            }

            return targetFirmCodes;
        }

        /// <summary>
        /// Derives the compatible firm code list from the remote context file text, then uses the
        /// shared private overload.
        /// </summary>
        internal static List<Tuple<uint, string>> GetTargetFirmCodesAndCmActIdsForLicenseTransfer(this CmTicket value, string remoteContextFileContent)
        {
            List<uint> compatibleFirmCodes;
            if (RepresentedContainerType(remoteContextFileContent) == CmContainerType.Dongle)
            {
                compatibleFirmCodes = Constants.FirmCodesDongle;
            }
            else
            {
                compatibleFirmCodes = Constants.FirmCodesAct;
            }

            return GetTargetFirmCodesAndCmActIdsForLicenseTransfer(value, compatibleFirmCodes);
        }

        /// <summary>
        /// Produces one (firm code, CmActId) pair per activation scheme of each compatible
        /// licensing system of the main license. A compatible system with no schemes still yields
        /// one pair with an empty CmActId. Pairs are not de-duplicated. For example, firm code X
        /// with schemes "a" and "b" gives (X,"a") and (X,"b").
        /// </summary>
        private static List<Tuple<uint, string>> GetTargetFirmCodesAndCmActIdsForLicenseTransfer(this CmTicket value, List<uint> compatibleFirmCodes)
        {
            List<Tuple<uint, string>> targetFirmCodes = new List<Tuple<uint, string>>();

            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicenseToTransfer = value.GetMainLicenseForTransfer();
            // A missing main license or a null LicensingSystem array returns an empty list instead
            // of failing in the loop.
            if (jsonTicketLicenseToTransfer != null && jsonTicketLicenseToTransfer.LicensingSystem != null)
            {
                foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem jsonTicketLicensingSystem in jsonTicketLicenseToTransfer.LicensingSystem)
                {
                    if (compatibleFirmCodes.Contains(jsonTicketLicensingSystem.FirmCode))
                    {
                        if (jsonTicketLicensingSystem.ActivationScheme != null && jsonTicketLicensingSystem.ActivationScheme.Length > 0)
                        {
                            foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem.JsonActivationScheme jsonTicketLicensingSystemActivationScheme in jsonTicketLicensingSystem.ActivationScheme)
                            {
                                targetFirmCodes.Add(new Tuple<uint, string>(jsonTicketLicensingSystem.FirmCode, jsonTicketLicensingSystemActivationScheme.CmActId));
                            }
                        }
                        else
                        {
                            targetFirmCodes.Add(new Tuple<uint, string>(jsonTicketLicensingSystem.FirmCode, string.Empty));
                        }
                    }
                }
            }

            return targetFirmCodes;
        }

        /// <summary>
        /// Same as the remote-context overload, but the type is taken from a known container; every
        /// type other than Dongle uses the Act firm codes.
        /// </summary>
        internal static List<Tuple<uint, string>> GetTargetFirmCodesAndCmActIdsForLicenseTransfer(this CmTicket value, CmContainer container)
        {
            List<uint> compatibleFirmCodes;
            if (container.Type == CmContainerType.Dongle)
            {
                compatibleFirmCodes = Constants.FirmCodesDongle;
            }
            else
            {
                compatibleFirmCodes = Constants.FirmCodesAct;
            }

            return GetTargetFirmCodesAndCmActIdsForLicenseTransfer(value, compatibleFirmCodes);
        }

        /// <summary>
        /// The three ticket-level ID helpers only unwrap the ticket and forward to the result-level
        /// versions below.
        /// </summary>
        internal static List<int> GetTicketLicenseIdsForActivation(this CmTicket value)
        {
            return GetTicketLicenseIdsForActivation(value.WrappedItem.Result);
        }

        internal static List<int> GetTicketLicenseIds(this CmTicket value)
        {
            return GetTicketLicenseIds(value.WrappedItem.Result);
        }

        internal static List<int> GetTicketLicenseIdsForDeactivation(this CmTicket value)
        {
            return GetTicketLicenseIdsForDeactivation(value.WrappedItem.Result);
        }

        /// <summary>
        /// True as soon as any license entry of the ticket carries the container-required
        /// constraint; a ticket with no license entries gives false.
        /// </summary>
        internal static bool HasTornetecContainerRequiredConstraint(this CmTicket value)
        {
            foreach (CmTicketLicenseEntry lic in value.Licenses)
            {
                if (lic.ConstraintInformation.HasTornetecContainerRequiredConstraint)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Joins the non-empty constraint descriptions of the ticket's license entries with " AND
        /// ", and returns "n/a" when none of them has one.
        /// </summary>
        internal static string FullConstraintInfo(this CmTicket value)
        {
            string result = string.Empty;
            int count = value.Licenses.Count;

            for (int i = 0; i < count; i++)
            {
                CmTicketLicenseEntry lic = value.Licenses[i];

                string s = lic.ConstraintInformation.FullConstraintInfo;
                if (!string.IsNullOrEmpty(s))
                {
                    result += s;

                    // The separator is added based on the entry's position in the list, not on
                    // whether a later entry has text.
                    if (i < count - 1)
                    {
                        result += " AND ";
                    }
                }
            }

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            else
            {
                return "n/a";
            }
        }

        /// <summary>
        /// Returns the required WibuKey ID of the first license entry that has this constraint;
        /// later entries are ignored, and "n/a" stands for no such entry.
        /// </summary>
        internal static string RequiredWibuKeyId(this CmTicket value)
        {
            foreach (CmTicketLicenseEntry lic in value.Licenses)
            {
                if (lic.ConstraintInformation.HasWibuKeyIdRequiredConstraint)
                {
                    return lic.ConstraintInformation.RequiredWibuKeyId;
                }
            }

            return "n/a";
        }

        #endregion

        #region JsonGetTicketInformationResult

        /// <summary>
        /// Distinct firm codes of every license that can still be activated, in order of first
        /// appearance. Unlike the ticket-level GetTargetFirmCodes there is no Act or Dongle filter
        /// here.
        /// </summary>
        internal static List<uint> GetTargetFirmCodesForActivation(this JsonGetTicketInformation.JsonGetTicketInformationResult value)
        {
            List<uint> targetFirmCodes = new List<uint>();

            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense[] jsonTicketLicenses = value.TicketLicense;
            foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense in jsonTicketLicenses)
            {
                if (jsonTicketLicense.CanBeActivated)
                {
                    JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem[] jsonTicketLicensingSystems = jsonTicketLicense.LicensingSystem;
                    foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem jsonTicketLicensingSystem in jsonTicketLicensingSystems)
                    {
                        uint firmCode = jsonTicketLicensingSystem.FirmCode;
                        if (!targetFirmCodes.Contains(firmCode))
                        {
                            targetFirmCodes.Add(firmCode);
                        }
                    }
                }
            }

            return targetFirmCodes;
        }

        /// <summary>
        /// Firm codes come only from the main transfer license, and only when it can be
        /// deactivated; otherwise the list is empty.
        /// </summary>
        internal static List<uint> GetTargetFirmCodesForDeactivation(this JsonGetTicketInformation.JsonGetTicketInformationResult value)
        {
            List<uint> targetFirmCodes = new List<uint>();

            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicenseToTransfer = value.GetMainLicenseForTransfer();
            if (jsonTicketLicenseToTransfer != null && !jsonTicketLicenseToTransfer.CanBeActivated && jsonTicketLicenseToTransfer.ReturnAllowed)
            {
                JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem[] jsonTicketLicensingSystems = jsonTicketLicenseToTransfer.LicensingSystem;
                foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem jsonTicketLicensingSystem in jsonTicketLicensingSystems)
                {
                    uint firmCode = jsonTicketLicensingSystem.FirmCode;
                    if (!targetFirmCodes.Contains(firmCode))
                    {
                        targetFirmCodes.Add(firmCode);
                    }
                }
            }

            return targetFirmCodes;
        }

        /// <summary>
        /// Chooses the ID list from the state of the main license. The main license is always
        /// activatable or return-allowed, so a non-activatable one always passes CanBeDeactivated.
        /// The empty list is therefore returned only when there is no main license at all.
        /// </summary>
        internal static List<int> GetTicketLicenseIdsForTransfer(this JsonGetTicketInformation.JsonGetTicketInformationResult value)
        {
            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicenseToTransfer = value.GetMainLicenseForTransfer();
            if (jsonTicketLicenseToTransfer != null)
            {
                if (jsonTicketLicenseToTransfer.CanBeActivated)
                {
                    return value.GetTicketLicenseIdsForActivation();
                }
                else if (jsonTicketLicenseToTransfer.CanBeDeactivated())
                {
                    return value.GetTicketLicenseIdsForDeactivation();
                }
            }

            return new List<int>();
        }

        /// <summary>
        /// Distinct IDs of all activatable licenses, in array order; an ID that appears twice is
        /// kept once.
        /// </summary>
        internal static List<int> GetTicketLicenseIdsForActivation(this JsonGetTicketInformation.JsonGetTicketInformationResult value)
        {
            List<int> resultIds = new List<int>();

            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense[] jsonTicketLicenses = value.TicketLicense;
            foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense in jsonTicketLicenses)
            {
                if (jsonTicketLicense.CanBeActivated)
                {
                    if (!resultIds.Contains(jsonTicketLicense.TicketLicenseId))
                    {
                        resultIds.Add(jsonTicketLicense.TicketLicenseId);
                    }
                }
            }

            return resultIds;
        }

        /// <summary>
        /// All license IDs in array order, with duplicates kept and no state filter.
        /// </summary>
        internal static List<int> GetTicketLicenseIds(this JsonGetTicketInformation.JsonGetTicketInformationResult value)
        {
            List<int> resultIds = new List<int>();

            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense[] jsonTicketLicenses = value.TicketLicense;
            foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense in jsonTicketLicenses)
            {
                resultIds.Add(jsonTicketLicense.TicketLicenseId);
            }

            return resultIds;
        }

        /// <summary>
        /// At most one ID: that of the main license, and only when it is deactivatable.
        /// </summary>
        internal static List<int> GetTicketLicenseIdsForDeactivation(this JsonGetTicketInformation.JsonGetTicketInformationResult value)
        {
            List<int> resultIds = new List<int>();

            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicenseToTransfer = value.GetMainLicenseForTransfer();
            if (jsonTicketLicenseToTransfer != null && jsonTicketLicenseToTransfer.CanBeDeactivated())
            {
                resultIds.Add(jsonTicketLicenseToTransfer.TicketLicenseId);
            }

            return resultIds;
        }

        /// <summary>
        /// Scans from the last index down and returns the first non-null license that is either
        /// activatable or allows a return. For example, [A activatable, B neither] returns A. It
        /// returns null when no license qualifies. TicketLicenseCount must not exceed the length of
        /// the TicketLicense array, because indexing starts at TicketLicenseCount minus one.
        /// </summary>
        internal static JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense GetMainLicenseForTransfer(this JsonGetTicketInformation.JsonGetTicketInformationResult value)
        {
            int ticketLicenseCount = value.TicketLicenseCount;

            // We assume...
            // "the last license is the one we need to transfer from A to B, in terms of the license type".
            for (int i = (ticketLicenseCount - 1); i >= 0; i--)
            {
                JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense jsonTicketLicense = value.TicketLicense[i];
                if (jsonTicketLicense != null)
                {
                    if (jsonTicketLicense.CanBeActivated || jsonTicketLicense.ReturnAllowed)
                    {
                        return jsonTicketLicense;
                    }
                }
            }

            return null;
        }

        #endregion

        #region JsonGetTicketInformationResult.JsonTicketLicense

        /// <summary>
        /// Returns the newest entry whose Kind is "Return" or "Activation", skipping other kinds
        /// from the end. A null license or no matching entry gives null.
        /// </summary>
        internal static JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonActivation GetLastActivation(this JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense value)
        {
            if (value != null)
            {
                int jsonActivationCount = value.Activation.Length;
                for (int i = (jsonActivationCount - 1); i >= 0; i--)
                {
                    JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonActivation jsonActivation = value.Activation[i];
                    if (jsonActivation.Kind == "Return" || jsonActivation.Kind == "Activation")
                    {
                        return jsonActivation;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True if any licensing system of the license uses a dongle firm code; an empty
        /// LicensingSystem array gives false.
        /// </summary>
        internal static bool TargetIsDongle(this JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense value)
        {
            if (value.LicensingSystem.Any())
            {
                List<uint> compatibleFirmCodes = Constants.FirmCodesDongle;
                foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem jsonTicketLicensingSystem in value.LicensingSystem)
                {
                    if (compatibleFirmCodes.Contains(jsonTicketLicensingSystem.FirmCode))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same test as TargetIsDongle against the Act firm codes. A license can match both when
        /// its systems use codes from both lists.
        /// </summary>
        internal static bool TargetIsAct(this JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense value)
        {
            if (value.LicensingSystem.Any())
            {
                List<uint> compatibleFirmCodes = Constants.FirmCodesAct;
                foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem jsonTicketLicensingSystem in value.LicensingSystem)
                {
                    if (compatibleFirmCodes.Contains(jsonTicketLicensingSystem.FirmCode))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shared condition for a return: already activated and return permitted. The ID and firm
        /// code helpers above use the same rule.
        /// </summary>
        internal static bool CanBeDeactivated(this JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense value)
        {
            return !value.CanBeActivated && value.ReturnAllowed;
        }

        #endregion

        #region JsonPerformDongleMigration

        /// <summary>
        /// Replaces each container update's UpdateContext with its decoded text in place. Calling
        /// it twice would decode already decoded text, and Convert.FromBase64String throws
        /// FormatException when the text is not valid Base64. Null response, result, list or
        /// context values are skipped.
        /// </summary>
        internal static void DecodeBase64(this JsonPerformDongleMigration value)
        {
            if (value != null && value.Result != null && value.Result.ContainerUpdates != null)
            {
                foreach (JsonPerformDongleMigration.ContainerUpdate update in value.Result.ContainerUpdates)
                {
                    if (update.UpdateContext != null)
                    {
                        update.UpdateContext = update.UpdateContext.FromBase64String();
                    }
                }
            }
        }

        #endregion

        #region JsonGetWibuKeyUpdateContext

        /// <summary>
        /// In-place decode of the single UpdateContext field. The null checks make a partial
        /// response a no-op, and the same call-once rule applies.
        /// </summary>
        internal static void DecodeBase64(this JsonGetWibuKeyUpdateContext value)
        {
            if (value != null && value.Result != null && value.Result.UpdateContext != null)
            {
                value.Result.UpdateContext = value.Result.UpdateContext.FromBase64String();
            }
        }

        #endregion

        #region JsonGetLicenses

        /// <summary>
        /// Same in-place decode for the license retrieval response.
        /// </summary>
        internal static void DecodeBase64(this JsonGetLicenses value)
        {
            if (value != null && value.Result != null && value.Result.UpdateContext != null)
            {
                value.Result.UpdateContext = value.Result.UpdateContext.FromBase64String();
            }
        }

        #endregion 

        #region JsonReturnLicenses

        /// <summary>
        /// Same in-place decode for the license return response.
        /// </summary>
        internal static void DecodeBase64(this JsonReturnLicenses value)
        {
            if (value != null && value.Result != null && value.Result.UpdateContext != null)
            {
                value.Result.UpdateContext = value.Result.UpdateContext.FromBase64String();
            }
        }

        #endregion

        #region Lists

        /// <summary>
        /// Joins serial numbers as "mask-serial" with ", ". For example, two containers give
        /// "3-1234567, 3-7654321". The trailing separator is trimmed, and an empty list gives "".
        /// </summary>
        internal static string GetCommaSeperatedSerialNumbers(this List<CmContainerInfo> value)
        {
            string commaSeperatedSerialNumbers = string.Empty;
            foreach (CmContainerInfo cmContainerInfo in value)
            {
                commaSeperatedSerialNumbers += cmContainerInfo.SerialNumber() + ", ";
            }
            
            // TrimEnd removes every trailing comma and space, which is only the separator because
            // serial numbers end in digits.
            commaSeperatedSerialNumbers = commaSeperatedSerialNumbers.TrimEnd(new char[] { ',', ' ' });

            return commaSeperatedSerialNumbers;
        }

        /// <summary>
        /// Values are formatted with the current culture's default integer formatting; for example
        /// [1, 2, 3] gives "1, 2, 3" and an empty list gives "".
        /// </summary>
        internal static string GetCommaSeperatedValues(this List<uint> value)
        {
            string commaSeperatedValues = string.Empty;
            foreach (uint v in value)
            {
                commaSeperatedValues += v + ", ";
            }

            commaSeperatedValues = commaSeperatedValues.TrimEnd(new char[] { ',', ' ' });

            return commaSeperatedValues;
        }

        /// <summary>
        /// For example [4, 5] gives "4; 5"; the trailing "; " is trimmed the same way as the comma
        /// versions.
        /// </summary>
        internal static string GetSemicolonSeperatedValues(this List<int> value)
        {
            string semicolonSeperatedValues = string.Empty;
            foreach (int v in value)
            {
                semicolonSeperatedValues += v + "; ";
            }

            semicolonSeperatedValues = semicolonSeperatedValues.TrimEnd(new char[] { ';', ' ' });

            return semicolonSeperatedValues;
        }

        #endregion
        
        #region String

        /// <summary>
        /// True only for an existing file whose path ends in one of the two remote context
        /// extensions. The EndsWith calls are case-sensitive, so a lower-case extension does not
        /// match.
        /// </summary>
        internal static bool IsPathToCodeMeterRemoteContextFile(this string value)
        {
            if (!File.Exists(value))
            {
                return false;
            }
            else if (value.EndsWith(".WibuCmRaC") || value.EndsWith(".WibuCmRaM"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the text content of a remote context file, not a path. The match is
        /// case-sensitive, and any text without the Act description maps to Dongle.
        /// </summary>
        internal static CmContainerType RepresentedContainerType(this string value)
        {
            if (value.Contains(@"Description=CodeMeterAct"))
            {
                return CmContainerType.Act;
            }
            else
            {
                return CmContainerType.Dongle;
            }
        }

        /// <summary>
        /// UTF-8 encodes the string, then Base64 encodes the bytes; for example "abc" becomes
        /// "YWJj".
        /// </summary>
        internal static string ToBase64String(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Inverse of ToBase64String: Base64 is decoded to bytes that are read as UTF-8, so "YWJj"
        /// gives "abc". Invalid Base64 throws FormatException.
        /// </summary>
        internal static string FromBase64String(this string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        /// <summary>
        /// Appends each string followed by ", " without trimming, so ["a", "b"] gives "a, b, " and
        /// an empty array gives "".
        /// </summary>
        internal static string GetCommaSeperatedStrings(this string[] value)
        {
            string commaSeperatedStrings = string.Empty;
            foreach (string s in value)
            {
                commaSeperatedStrings += s + ", ";
            }

            return commaSeperatedStrings;
        }
        
        #endregion
    }
}
