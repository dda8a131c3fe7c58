using CodeMeter;
using System;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// This class is used to categorize the results of static methods of the CmContainer, which are returning lists with CmBoxInfo objects. 
    /// Such an information is not enough to distinguish dongles and act containers or respectively local and LAN containers.
    /// </summary>
    internal class CmContainerInfo
    {
        #region Instance Data

        private CmBoxInfo wrappedItem;
        private string serverName;
        private CmContainerType containerType;
        private CmContainerLocation containerLocation;
        
        #endregion

        #region Constructor

        /// <summary>
        /// serverName defaults to empty, which local containers use, while LAN results pass the
        /// server they were found on. Type and location cannot change after construction.
        /// </summary>
        internal CmContainerInfo(CmBoxInfo wrappedItem, CmContainerType containerType, CmContainerLocation containerLocation, string serverName = "")
        {
            this.wrappedItem = wrappedItem;
            this.serverName = serverName;
            this.containerType = containerType;
            this.containerLocation = containerLocation;
        }

        #endregion

        #region Properties

        internal CmBoxInfo WrappedItem
        {
            get { return wrappedItem; }
        }

        internal CmContainerType Type
        {
            get { return containerType; }            
        }

        internal CmContainerLocation Location
        {
            get { return containerLocation; }            
        }

        /// <summary>
        /// BoxMask and SerialNumber read through to the wrapped CmBoxInfo. Together they select the
        /// container in the access calls.
        /// </summary>
        internal ushort BoxMask
        {
            get { return wrappedItem.BoxMask; } 
        }

        internal uint SerialNumber
        {
            get { return wrappedItem.SerialNumber; }
        }        

        internal string ServerName
        {
            get { return serverName; }
        }

        #endregion

    }
}
