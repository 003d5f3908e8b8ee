/*
 * Event data with one flag: whether to prompt for a storage device.
 */
using System;

namespace DorroTia
{
    public class StorageDevicePromptEventArgs : EventArgs
    {
        public bool PromptForDevice { get; set; }
    }
}
