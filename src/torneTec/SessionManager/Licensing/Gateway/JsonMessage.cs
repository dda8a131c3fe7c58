using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SessionManager.Licensing.Gateway
{
    /// <summary>
    /// Base of every gateway reply type. Each derived class adds its own Result next to this shared
    /// ReturnMessage, so one ReturnCode check can precede reading any Result.
    /// </summary>
    public class JsonMessage
    {
        /// <summary>
        /// Default return message  class.
        /// </summary>
        public class JsonReturnMessage
        {
            /// <summary>
            ///  return value to decide between success (1) and failure. This value must be checked by the
            ///  session manager.
            /// </summary>
            public int ReturnCode { get; set; }

            /// <summary>
            /// error message to show to user
            /// </summary>
            public string ErrorText { get; set; }

            /// <summary>
            /// an internal error code that could be analyzed by the server side.
            /// </summary>
            public string InternalErrorCode { get; set; }

            /// <summary>
            /// an internal error text that could be analyzed by the server side.
            /// </summary>
            public string InternalErrorText { get; set; }

            /// <summary>
            /// version of the gateway running on the server-side.
            /// </summary>
            public string Version {get;set;}

        }

        /// <summary>
        /// Public field rather than property; it is null when the reply has no ReturnMessage
        /// object, so read ReturnCode only after a null check.
        /// </summary>
        public JsonReturnMessage ReturnMessage;

    }

    /// <summary>
    /// Returns the result of the access simulation method.
    /// </summary>
    /// <remarks>The SSM will simulate an access with the containers at the gateway and will return the hash value of the result.</remarks>
    public class JsonGatewayAccessSimulation : JsonMessage
    {
        /// <summary>
        /// Hash code of the files content which has been sent as an argument.
        /// </summary>
        public string Result { get; set; }
    }

    /// <summary>
    /// Return class of the PerformDongleMigration method
    /// </summary>
    public class JsonPerformDongleMigration : JsonMessage
    {
        /// <summary>
        /// container update instruction object (ACKLicenses or WibuBox API)
        /// </summary>
        public class ContainerUpdate
        {
            /// <summary>
            /// the order index of the update stream. This is implicitly given by the array position but it might be necessary to keep the original order.
            /// </summary>
            public int OrderIndex;

            /// <summary>
            /// the serial no of the container this update should be applied to 
            /// </summary>
            public string SerialNo;

            /// <summary>
            /// the ticket no this update is linked to
            /// </summary>
            public string TicketNo;

            /// <summary>
            /// the container update collected by wibu box
            /// </summary>
            public string UpdateContext;

            /// <summary>
            /// length of update context
            /// </summary>
            public uint Length;

            /// <summary>
            /// checksum (MD5) of content. You might need to encode the bytes of your string in utf-8 format to compute the hash value.
            /// </summary>
            public string MD5;
        }

        /// <summary>
        /// contains the JsonPerformDongleMigration result
        /// </summary>
        public class JsonPerformDongleMigrationResult
        {
            /// <summary>
            /// All container update information are stored within this list. The SSM must check the container update instructions in the list.
            /// </summary>
            public List<ContainerUpdate> ContainerUpdates { get; set; }
        }

        /// <summary>
        /// Null when the reply has no result. Each ContainerUpdate carries its own OrderIndex, so
        /// order may come from that field and not only from list position.
        /// </summary>
        public JsonPerformDongleMigrationResult Result { get; set; }
    }

    /// <summary>
    /// Result class for the GetTicketsForActivationNumber service method
    /// </summary>
    public class JsonGetTicketsForActivationNumber : JsonMessage
    {
        /// <summary>
        /// Pairs the requested activation number with the tickets found for it. TicketNos may be
        /// null or empty if the reply lists none.
        /// </summary>
        public class JsonGetTicketsForActivationNumberResult
        {
            /// <summary>
            /// Contains the requested activation number.
            /// </summary>
            public string ActivationNo { get; set; }

            /// <summary>
            /// list of ticket numbers containing the activation number.
            /// </summary>
            public List<string> TicketNos { get; set; }
        }

        /// <summary>
        /// Null when the reply has no result; check ReturnMessage before use.
        /// </summary>
        public JsonGetTicketsForActivationNumberResult Result { get; set; }
    }

    /// <summary>
    /// Result class for the ConfirmWibuKeyInvalidation service method
    /// </summary>
    public class JsonConfirmWibuKeyInvalidation : JsonMessage
    {
        /// <summary>
        /// Status is a plain bool field, so a reply without the value reads as false, the state
        /// that asks for a manual check.
        /// </summary>
        public class JsonConfirmWibuKeyInvalidationResult
        {
            /// <summary>
            /// the status of the method. <code>true</code> indicates that the WibuKey is correctly invalidated and can be removed safely from the user.
            /// <code>false</code> indicates that the SSM has to check if the WibuKey was actually invalidated. If that is not the case the SSM has to check
            /// the ReturnMessage for more information.
            /// </summary>
            public bool Status;
        }

        /// <summary>
        /// Null when the reply has no result; a missing result can't be told apart from a failed
        /// one without ReturnMessage.
        /// </summary>
        public JsonConfirmWibuKeyInvalidationResult Result;
    }

    /// <summary>
    /// Result class for the GetWibuKeyUpdateContext service method
    /// </summary>
    public class JsonGetWibuKeyUpdateContext : JsonMessage
    {
        /// <summary>
        /// The nested name differs from the enclosing GetWibuKeyUpdateContext reply but is its
        /// result shape. Length is int here while the other update replies use uint.
        /// </summary>
        public class JsonGetDummyWibuKeyEntryResult
        {
            /// <summary>
            /// the update context created by WibuBox. This must be checked and applied on a WibuKey!
            /// </summary>
            public string UpdateContext { get; set; }

            /// <summary>
            /// length of update context
            /// </summary>
            public int Length { get; set; }

            /// <summary>
            /// checksum (MD5) of content. You might need to encode the bytes of your string in utf-8 format to compute the hash value.
            /// </summary>
            public string Md5 { get; set; }
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetDummyWibuKeyEntryResult Result;
    }

    /// <summary>
    /// Result class for the GetTicketInformation service method
    /// </summary>
    public class JsonGetTicketInformation : JsonMessage
    {
        /// <summary>
        /// Ticket details with nested licenses, licensing systems and activations. Dates are kept
        /// as strings and never parsed as DateTime here.
        /// </summary>
        public class JsonGetTicketInformationResult
        {
            /// <summary>
            /// One license on the ticket. CanBeActivated is bool here but string in
            /// JsonLicensingSystem, so the two can't be compared directly.
            /// </summary>
            public class JsonTicketLicense
            {
                /// <summary>
                /// A licensing system a ticket license can be activated on, with current and
                /// maximum activation counts.
                /// </summary>
                public class JsonLicensingSystem
                {
                    /// <summary>
                    /// One way of activating; OperatingSystem lists the platforms it applies to and
                    /// may be null.
                    /// </summary>
                    public class JsonActivationScheme
                    {
                        public string Name;
                        public string CmActId;
                        public string ActivationMethod;
                        public string[] OperatingSystem;
                    }

                    public int Id;
                    public string Name;
                    /// <summary>
                    /// uint, so a negative number in the reply can't be stored.
                    /// </summary>
                    public uint FirmCode;
                    public int ActivationCountMax;
                    public string TelephoneId;
                    public int ActivationCountCurrent;
                    public JsonActivationScheme[] ActivationScheme;
                    /// <summary>
                    /// String, not bool, so its values pass through without conversion.
                    /// </summary>
                    public string CanBeActivated;
                }

                /// <summary>
                /// One activation already made for the license. ActivationDate stays a string.
                /// </summary>
                public class JsonActivation
                {
                    public int ActivationId;
                    public string ActivationStatus;
                    public string CmBoxSerial;
                    public string Comment;
                    public uint FirmCode;
                    public string ActivationDate;
                    public string Kind;
                }

                public int TicketLicenseId;
                public string Name;
                public string ItemIdentification;
                public bool ReturnAllowed;
                public string ReturnType;
                public bool SplitAllowed;
                public string ActivationType;
                public int ActivationCountCurrent;
                public string NextActivation;
                /// <summary>
                /// Arrays may be null when the reply leaves them out; check before iterating.
                /// </summary>
                public JsonLicensingSystem[] LicensingSystem;
                public JsonActivation[] Activation;
                public int SplitLicenseQuantity;
                public bool LicensingSystemSwitchAllowed;
                public bool CanBeActivated;
            }

            public string TicketIdentification;
            public string CustomerIdentification;
            public string ClientIdentification;
            public string CreationDate;
            public bool TempBlocked;
            public string OrderIdentification;
            public long OrderId;
            /// <summary>
            /// TicketLicenseCount is a separate field and is never checked against this array's
            /// length here.
            /// </summary>
            public JsonTicketLicense[] TicketLicense;
            public int TicketLicenseCount;
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetTicketInformationResult Result;
    }

    /// <summary>
    /// Result class for the GetLicenses service method
    /// </summary>
    public class JsonGetLicenses : JsonMessage
    {
        /// <summary>
        /// Same shape as the ReturnLicenses and GetLicenseUpdateAgain results: content, MD5 of the
        /// content, and its length.
        /// </summary>
        public class JsonGetLicensesResult
        {
            /// <summary>
            /// the update context created by ACKLicense and/or WibuBox. This must be checked and applied on a container.
            /// </summary>
            public string UpdateContext;
            /// <summary>
            /// checksum (MD5) of content. You might need to encode the bytes of your string in utf-8 format to compute the hash value.
            /// </summary>
            public string Md5;
            /// <summary>
            /// length of update context
            /// </summary>
            public uint Length;
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetLicensesResult Result;
    }

    /// <summary>
    /// Result class for the ReturnLicenses service method
    /// </summary>
    public class JsonReturnLicenses : JsonMessage
    {
        /// <summary>
        /// Same content/MD5/length shape as the GetLicenses result.
        /// </summary>
        public class JsonReturnLicensesResult
        {
            /// <summary>
            /// the update context created by ACKLicense and/or WibuBox. This must be checked and applied on a container.
            /// </summary>
            public string UpdateContext;
            /// <summary>
            /// checksum (MD5) of content. You might need to encode the bytes of your string in utf-8 format to compute the hash value.
            /// </summary>
            public string Md5;
            /// <summary>
            /// length of update context
            /// </summary>
            public uint Length;
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonReturnLicensesResult Result;
    }

    /// <summary>
    /// Result class for the ConfirmLicenseUpdate service method
    /// </summary>
    public class JsonConfirmLicenseUpdate : JsonMessage
    {
        /// <summary>
        /// Status is a plain bool field, so a missing value reads as false.
        /// </summary>
        public class JsonConfirmLicenseUpdateResult
        {
            /// <summary>
            /// <code>true</code> indicates that the license if properly confirmed and can be active after next reboot.
            /// <code>false</code> indicates that the SSM has to check if the WibuKey was actually invalidated. If that is not the case the SSM has to check
            /// the ReturnMessage for more information.
            /// </summary>
            public bool Status;
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonConfirmLicenseUpdateResult Result;
    }

    /// <summary>
    /// Result class for the GetLicenseInformationFile service method
    /// </summary>
    public class JsonGetLicenseInformationFile : JsonMessage
    {
        /// <summary>
        /// Unlike the update-context results, the content sits in LicenseInformationFile; Length is
        /// the size of that file content.
        /// </summary>
        public class JsonGetLicenseInformationFileResult
        {
            /// <summary>
            /// contains the requested .html file. You might need to decode the bytes of your string in utf-8 format to get the initial .html file.
            /// </summary>
            public string LicenseInformationFile;
            /// <summary>
            /// checksum (MD5) of content. You might need to encode the bytes of your string in utf-8 format to compute the hash value.
            /// </summary>
            public string Md5;
            /// <summary>
            /// length of update context
            /// </summary>
            public uint Length;
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetLicenseInformationFileResult Result;
    }

    /// <summary>
    /// Result class for the GetLicenseUpdateAgain service method
    /// </summary>
    public class JsonGetLicenseUpdateAgain : JsonMessage
    {
        /// <summary>
        /// Same content/MD5/length shape as the GetLicenses result.
        /// </summary>
        public class JsonGetLicenseUpdateAgainResult
        {
            /// <summary>
            /// the update context created by ACKLicense and/or WibuBox. This must be checked and applied on a container.
            /// </summary>
            public string UpdateContext;
            /// <summary>
            /// checksum (MD5) of content. You might need to encode the bytes of your string in utf-8 format to compute the hash value.
            /// </summary>
            public string Md5;
            /// <summary>
            /// length of update context
            /// </summary>
            public uint Length;
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetLicenseUpdateAgainResult Result;
    }

    /// <summary>
    /// Result class for the GetServiceStatus method
    /// </summary>
    public class JsonGetServiceStatus : JsonMessage
    {
        /// <summary>
        /// One availability flag per backend service; a flag missing from the reply reads as false.
        /// </summary>
        public class JsonGetServiceStatusResult
        {
            /// <summary>
            /// Bool properties default to false, so a missing flag looks the same as a service that
            /// is down.
            /// </summary>
            public bool TicketService { get; set; }
            public bool WibuBoxInvalidationService { get; set; }
            public bool ActivationNoService { get; set; }
            public bool torneTecLicenseGateway { get; set; }
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetServiceStatusResult Result;
    }

    /// <summary>
    /// Result class for the GetInvalidationStatus method
    /// </summary>
    public class JsonGetInvalidationStatus : JsonMessage
    {
        /// <summary>
        /// IsInvalidated is a non-nullable bool, so an unknown entry can't be null here and reads
        /// as false.
        /// </summary>
        public class JsonGetInvalidationStatusResult
        {
            /// <summary>
            /// <code>true</code> indicates that the torneTec has found containers with matching serial no. This can be a container
            /// with or without a license entry for a license from torneTec. Within the Dongle string is the information about the
            /// license situation (none or the torneTec license that will be downgraded to an informational license after migration) 
            /// </summary>
            public bool CanInvalidate { get; set; }

            /// <summary>
            /// <code>false</code> indicates that the serial is an unknown Wibu-CodeMeter serial from torneTec license point of view.
            /// The caller cannot invalidate the serial.
            /// </summary>
            public bool HasdSPACEEntry { get; set; }

            /// <summary>
            /// status if the torneTec entry is invalid (true), usable (false), or if the entry is unknown (null)
            /// </summary>
            public bool IsInvalidated { get; set; }

            /// <summary>
            /// serial no of the container this invalidation status is queried for.
            /// </summary>
            public string SerialNo { get; set; }

            /// <summary>
            /// contains a string that gives information about the license situation.
            /// </summary>
            public string Dongle { get; set; }
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetInvalidationStatusResult Result;
    }

    /// <summary>
    /// Result class for the GetConstraintInformation service method
    /// </summary>
    public class JsonGetConstraintInformation : JsonMessage
    {
        /// <summary>
        /// Information about obligations or owed services.
        /// </summary>
        public class JsonConstraint
        {
            /// <summary>
            /// order index of constraint. This is implicitly added by order of the array but can be additionally added.
            /// </summary>
            public int OrderIndex { get; set; }

            /// <summary>
            /// name of constraint (can be empty)
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// and/or conjunction to the previous constraint
            /// </summary>
            public string ConjunctionType { get; set; }

            /// <summary>
            /// Constraint type (not important in current implementation)
            /// </summary>
            public string ContraintType { get; set; }


            /// <summary>
            /// Free text of the constraint; may be null when the reply omits it.
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// uint, so a negative number in the reply can't be stored.
            /// </summary>
            public uint ProductCode { get; set; }

        }

        /// <summary>
        /// Contains scope information about the constraints.
        /// </summary>
        public class JsonConstraintInfo
        {
            /// <summary>
            /// Information about obligations or owed services.
            /// </summary>
            public List<JsonConstraint> Constraints { get; set; }

            /// <summary>
            /// Ticket license the listed constraints belong to.
            /// </summary>
            public int TicketLicenseId { get; set; }
        }


        /// <summary>
        /// json return class that holds the constraint informations
        /// </summary>
        public class JsonGetConstraintInformationResult
        {
            /// <summary>
            /// Ticket the constraint information was requested for.
            /// </summary>
            public string TicketNo { get; set; }

            /// <summary>
            /// One entry per ticket license; null when the reply omits the list.
            /// </summary>
            public List<JsonConstraintInfo> LicenseConstraints { get; set; }

        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetConstraintInformationResult Result;


    }

    /// <summary>
    /// Result class for the GetTicketsByContext service method
    /// </summary>
    public class JsonGetTicketsByContext : JsonMessage
    {
        /// <summary>
        /// One ticket found for the container serial number given in the request.
        /// </summary>
        public class Ticket
        {
            /// <summary>
            /// ticket no
            /// </summary>
            public string TicketNo;

            /// <summary>
            /// True when the ticket still has activations pending.
            /// </summary>
            public bool HasPendingActivations;
        }

        /// <summary>
        /// Tickets found for the serial number sent with the request.
        /// </summary>
        public class JsonGetTicketsByContextResult
        {
            /// <summary>
            /// contains the serial number of the container which has passed as an argument
            /// </summary>
            public string SerialNo;

            /// <summary>
            /// all valid tickets.
            /// </summary>
            public List<Ticket> Tickets;
        }

        /// <summary>
        /// Null when the reply has no result.
        /// </summary>
        public JsonGetTicketsByContextResult Result;
    }
}
