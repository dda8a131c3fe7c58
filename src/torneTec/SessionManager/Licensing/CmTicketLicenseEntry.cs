using torneTec.SessionManager.Licensing.Gateway;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// This class represents a license entry of a CodeMeter ticket.
    /// </summary>
    class CmTicketLicenseEntry
    {
        #region member fields

        /// <summary>
        /// Combines one ticket license with its constraints, taken from the constraint result for
        /// the whole ticket.
        /// </summary>
        private JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense ticketLicense;
        private List<uint> firmCodes = new List<uint>();
        private string containerSerialNumber = string.Empty;
        private CmConstraintInfo constraintInformation;
        private bool canBeActivated;
        private bool canBeReturned;

        #endregion

        #region Ctor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ticketLicense">The wrapped license entry (from ticket info).</param>
        /// <param name="constraintInformation">The constraint information of this license entry.</param>
        public CmTicketLicenseEntry(
            JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense ticketLicense,
            JsonGetConstraintInformation.JsonGetConstraintInformationResult constraintInformation)
        {
            // Exceptions are logged and swallowed. Fields not yet reached keep their defaults: an
            // empty firm code list, an empty serial number and false flags.
            try
            {
                this.ticketLicense = ticketLicense;

                // Find constraint information for this license entry.
                JsonGetConstraintInformation.JsonConstraintInfo constraints = null;
                if (constraintInformation != null &&
                    constraintInformation.LicenseConstraints != null)
                {
                    // Only the first constraint set with a matching TicketLicenseId is used; no
                    // match leaves it null.
                    constraints = constraintInformation.LicenseConstraints.Find(info => info.TicketLicenseId == ticketLicense.TicketLicenseId);

                    // Sort constraints.
                    if (constraints != null)
                    {
                        // The sorted list is written back into the shared result object, so other
                        // entries and later readers see the OrderIndex order as well.
                        constraints.Constraints = constraints.Constraints.OrderBy(constraint => constraint.OrderIndex).ToList();
                    }
                }

                // Created even for null constraints, so the property is null only if an exception
                // occurred earlier.
                this.constraintInformation = new CmConstraintInfo(constraints);

                // Can be activated?
                this.canBeActivated = ticketLicense.CanBeActivated;

                // Can be returned?
                if (canBeActivated == false)
                {
                    // An entry that can be activated always reports that it cannot be returned;
                    // ReturnAllowed counts only for entries that cannot be activated.
                    this.canBeReturned = ticketLicense.ReturnAllowed;
                }

                if (ticketLicense.LicensingSystem.Any() == true)
                {
                    foreach (JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonLicensingSystem item in ticketLicense.LicensingSystem)
                    {
                        this.firmCodes.Add(item.FirmCode);
                    }
                }

                JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense.JsonActivation lastActivation = ticketLicense.GetLastActivation();
                if (lastActivation != null)
                {
                    // Serial number of the most recent activation; without any activation it stays
                    // empty.
                    this.containerSerialNumber = lastActivation.CmBoxSerial;
                }
            }
            catch(System.Exception exception)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at " +
                    "torneTec.SessionManager.Licensing.CmTicketLicenseEntry.Ctor.",
                    exception);

                SessionManagerLogging.WriteInfoLogEntry("Info about specified parameters: " +
                    "'ticketLicense.Name'=" + ticketLicense.Name + "', " +
                    "ticketLicense.TicketLicenseId'=" + ticketLicense.TicketLicenseId);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the identification.
        /// </summary>
        internal string Identification
        {
            get
            {
                return this.ticketLicense.ItemIdentification;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        internal string Name
        {
            get
            {
                return this.ticketLicense.Name;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the entry could be activated.
        /// </summary>
        internal bool CanBeActivated
        {
            get
            {
                return this.canBeActivated;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the entry can be returned.
        /// </summary>
        internal bool CanBeReturned
        {
            get
            {
                return this.canBeReturned;
            }
        }

        /// <summary>
        /// Gets a list of target firmcodes.
        /// </summary>
        internal List<uint> FirmCodes
        {
            get
            {
                return this.firmCodes;
            }
        }

        /// <summary>
        /// The serial number for the container the entry is activated with or will be activated with (if license is already activated = CanBeActivated == false).
        /// </summary>
        internal string ContainerSerialNumber
        {
            get
            {
                return this.containerSerialNumber;
            }
        }

        /// <summary>
        /// Gets a instance defining the constraint information (= license constraints associated with each license).
        /// </summary>
        internal CmConstraintInfo ConstraintInformation
        {
            get
            {
                return this.constraintInformation;
            }
        }

        #endregion
    }
}
