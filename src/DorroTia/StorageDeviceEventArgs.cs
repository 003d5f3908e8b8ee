using System;

namespace DorroTia
{
    /// <summary>
    /// Contains several members used for identifying which
    /// event occurred and the response of the event.
    /// </summary>
    public class StorageDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// The actual selector was invoked and the results from it.
        /// </summary>
        public StorageDeviceSelectorEventResponse EventResponse { get; set; }
    }
}
