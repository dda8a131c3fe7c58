using torneTec.SessionManager.Licensing.Gateway;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// Represents a ticket that was received from the license web portal.
    /// </summary>
    class CmTicket : INotifyPropertyChanged, IComparable<CmTicket>, IComparable
    {
        #region member fields

        /// <summary>
        /// Holds the last loaded portal answer. The fields below are copied from it by Initialize
        /// and keep their empty defaults until a result with content arrives.
        /// </summary>
        private JsonGetTicketInformation wrappedItem;
        private string identification = string.Empty;
        private string customerIdentification = string.Empty;
        private string orderIdentification = string.Empty;
        private string creationDate = string.Empty;
        private bool isBlocked;
        private ObservableCollection<CmTicketLicenseEntry> licenses = new ObservableCollection<CmTicketLicenseEntry>();

        #endregion


        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ticketInformation">The JSON ticket information.</param>
        public CmTicket(JsonGetTicketInformation ticketInformation)
        {
            this.wrappedItem = ticketInformation;
            Initialize();
        }

        #endregion


        #region private methods

        /// <summary>
        /// Initializes the properties of this instance if the wrapped JSON ticket information is delivered.
        /// </summary>
        private void Initialize()
        {
            // Exceptions are logged and swallowed, so a failure midway leaves some fields updated
            // and the license list only partly filled.
            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmTicket.Initialize: Start.");

                var info = this.wrappedItem.Result;
                // With a null Result nothing is changed: a new ticket keeps empty strings, and a
                // refreshed one keeps its previous values and licenses even though wrappedItem
                // already holds the new answer.
                if(info != null)
                {
                    // Initialize.
                    this.identification = this.wrappedItem.Result.TicketIdentification;
                    this.customerIdentification = this.wrappedItem.Result.CustomerIdentification;
                    this.orderIdentification = this.wrappedItem.Result.OrderIdentification;
                    this.creationDate = this.wrappedItem.Result.CreationDate;
                    this.isBlocked = this.wrappedItem.Result.TempBlocked;

                    // Add contained license entries regardless the license status.
                    this.licenses.Clear();

                    // The list cleared above is the same instance the UI is bound to, so it is
                    // emptied and refilled rather than replaced. With a count of 0 it stays empty
                    // and no constraint request is sent.
                    int licenseCount = this.wrappedItem.Result.TicketLicenseCount;
                    if(licenseCount > 0)
                    {
                        // Constraints are fetched once per ticket and shared by all its entries; a
                        // null result yields entries without constraints.
                        JsonGetConstraintInformation.JsonGetConstraintInformationResult constraints = this.GetConstraints(info);

                        // The count only decides whether the loop runs; the entries come from the
                        // TicketLicense list itself.
                        foreach(JsonGetTicketInformation.JsonGetTicketInformationResult.JsonTicketLicense ticketLicense in this.wrappedItem.Result.TicketLicense)
                        {
                            this.licenses.Add(
                                new CmTicketLicenseEntry(
                                    ticketLicense,
                                    constraints));
                        }
                    }
                }

                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmTicket.Initialize: End.");
            }
            catch (Exception exception)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method " +
                    "tornetec.SessionManager.Licensing.CmTicket.Initialize.", 
                    exception);
            }
        }

        /// <summary>
        /// Gets the constraint information from the licensing web portal.
        /// </summary>
        /// <param name="ticketInformation">The ticket information.</param>
        private JsonGetConstraintInformation.JsonGetConstraintInformationResult GetConstraints(JsonGetTicketInformation.JsonGetTicketInformationResult ticketInformation)
        {
            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmTicket.GetConstraints: Start.");

                // Get constraints for returning the ticket license.
                JsonGetConstraintInformation constraintInformation;
                // The ids are sent to the portal as one semicolon-separated string.
                string ticketLicenseIds = ticketInformation
                    .GetTicketLicenseIdsForTransfer()
                    .GetSemicolonSeperatedValues();

                JsonCall licensingGatewayJsonCall = new JsonCall();
                var callResult = licensingGatewayJsonCall.GetConstraintInformation(ticketInformation.TicketIdentification, ticketLicenseIds, out constraintInformation);
                // A failed call is only logged. The Result of whatever the out value holds is
                // still returned, and any exception goes to the catch below, which returns null.
                if(callResult.Type != CallResultType.Ok)
                {
                    SessionManagerLogging.WriteErrorLogEntry("An error occurred at method " +
                        "tornetec.SessionManager.Licensing.CmTicket.GetConstraints: " +
                        "Constraint information for ticketLicenseIds '" + ticketLicenseIds + "' is not available.");
                }
                
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmTicket.GetConstraints: End.");

                return constraintInformation.Result;
            }
            catch (Exception exception)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method " +
                    "tornetec.SessionManager.Licensing.CmTicket.GetConstraints. Method will return null.", 
                    exception);

                return null;
            }
        }

        #endregion


        #region internal methods

        /// <summary>
        /// Refreshes the ticket information of this instance.
        /// </summary>
        internal void Refresh()
        {
            // Exceptions are logged and swallowed, so callers get no failure signal from Refresh.
            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmTicket.Refresh: Start.");

                // Get ticket information.
                JsonGetTicketInformation ticketInformation;
                JsonCall licensingGatewayJsonCall = new JsonCall();
                // The request uses the identification from the last successful load.
                var callResult = licensingGatewayJsonCall.GetTicketInformation(Identification, out ticketInformation);

                if (callResult.Type != CallResultType.Ok)
                {
                    // Technical error.
                    SessionManagerLogging.WriteErrorLogEntry("An error occurred while trying to get information for the ticket '" + Identification + "'. CmTicket could not be updated and will keep its former information for the wrapped ticket.");
                }
                else
                {
                    // Update UI.
                    this.wrappedItem = ticketInformation;
                    // wrappedItem must be replaced before Initialize, because Initialize reads all
                    // values from it.
                    this.Initialize();
                    // An empty property name tells binding clients that all properties changed.
                    this.OnPropertyChanged(string.Empty);
                }

                SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.CmTicket.Refresh: End.");
            }
            catch (Exception exception)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.CmTicket.Refresh.", exception);
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Gets the wrapped JSON ticket information.
        /// </summary>
        internal JsonGetTicketInformation WrappedItem
        {
            get { return wrappedItem; }
        }

        /// <summary>
        /// Gets the identification.
        /// </summary>
        internal string Identification
        {
            get { return this.identification; }
        }

        /// <summary>
        /// Gets the customer identification.
        /// </summary>
        internal string CustomerIdentification
        {
            get { return this.customerIdentification; }
        }

        /// <summary>
        /// Gets the order identification.
        /// </summary>
        internal string OrderIdentification
        {
            get { return this.orderIdentification; }
        }

        /// <summary>
        /// Gets the string representation of the creation date.
        /// </summary>
        internal string CreationDate
        {
            get { return creationDate; }
        }

        /// <summary>
        /// Gets a value indicating whether the ticket is blocked.
        /// </summary>
        internal bool IsBlocked
        {
            get { return this.isBlocked; }
        }

        /// <summary>
        /// Represents the contained licenses.
        /// </summary>
        internal ObservableCollection<CmTicketLicenseEntry> Licenses
        {
            get { return this.licenses; }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Supports the UI binding and the "INotifyPropertyChanged" interface.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Supports the UI binding and the "INotifyPropertyChanged" interface.
        /// Call this method wherever you have to indicate that the UI binding should be updated for the specified parameter name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IComparable<CmTicket> Members

        /// <summary>
        /// Compares the specified <see cref="CmTicket"/> in a sort order.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// 
        /// Return value     Description
        /// Less than zero   This instance is less than the other parameter.
        /// Zero   This instance is equal to the other parameter.
        /// Greater than zero  This instance is greater than the other parameter.
        /// </returns>
        public int CompareTo(CmTicket other)
        {
            // Return if "other" is null.
            if (other == null)
            {
                // This instance sorts after null. CompareTo(object) casts with "as", so any
                // object that is not a CmTicket compares the same way and is never equal.
                return 1;
            }

            // We use the identification for comparing/sorting.
            return String.Compare(this.Identification, other.Identification, StringComparison.Ordinal);
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Compares the specified object in a sort order.
        /// </summary>
        /// <param name="obj">The other.</param>
        /// <returns>A signed number indicating the relative values of this instance and the
        /// <paramref name="obj"/> parameter.
        ///
        /// Return value     Description
        /// Less than zero   This instance is less than the other parameter.
        /// Zero   This instance is equal to the other parameter.
        /// Greater than zero  This instance is greater than the other parameter.
        /// </returns>
        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as CmTicket);
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Returns the identification.
        /// </summary>
        /// <returns/>
        public override string ToString()
        {
            return this.Identification;
        }

        /// <summary>
        /// Returns true if both this objects are equal.
        /// </summary>
        /// <param name="other"/>
        /// <returns/>
        public override bool Equals(object other)
        {
            // Equality is an ordinal match of Identification, consistent with GetHashCode, which
            // hashes the same string.
            return this.CompareTo(other) == 0;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return this.Identification.GetHashCode();
        }

        #endregion
    }
}
