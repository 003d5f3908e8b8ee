/*
 * Exercises StorageDeviceManager's events by removing and blocking the Storage folder between
 * updates. The handlers count each event and set its response. Prompt after a disconnect makes the
 * manager ask for a device again, while None after a canceled selector stops asking, so no device
 * is taken afterwards.
 */
using System.IO;
using DorroTia;
using Microsoft.Xna.Framework;
using Xunit;

namespace Intelligence.Tests
{
    public class StorageDeviceManagerTests
    {
        [Fact]
        public void EventsAreRaisedAndTheirResponseDecidesWhetherToAskAgain()
        {
            GameDriver game = GameDriver.Restart();
            StorageDeviceManager manager = new StorageDeviceManager(game);
            int disconnected = 0, canceled = 0;
            manager.DeviceDisconnected += (sender, e) => { disconnected++; e.EventResponse = StorageDeviceSelectorEventResponse.Prompt; };
            manager.DeviceSelectorCanceled += (sender, e) => { canceled++; e.EventResponse = StorageDeviceSelectorEventResponse.None; };
            GameTime time = new GameTime();

            manager.Update(time);
            Assert.True(manager.Device.IsConnected);

            // Prompt: the device went away, so the selector is shown again and finds it.
            Directory.Delete("Storage", true);
            manager.Update(time);
            Assert.Equal(1, disconnected);
            // Prompt made the manager select a device again, and it is connected.
            Assert.True(manager.Device.IsConnected);

            // With no device to be had the selector comes back empty; None stops asking.
            Directory.Delete("Storage", true);
            File.WriteAllText("Storage", "");
            manager.Update(time);
            Assert.Equal(2, disconnected);
            Assert.Equal(1, canceled);
            // With a file blocking the folder the selector finds nothing, giving a second
            // disconnect, one cancel and no device.
            Assert.Null(manager.Device);
            File.Delete("Storage");
            manager.Update(time);
            Assert.Null(manager.Device);
            // None stopped any further asking, so even with the file gone no device is taken and
            // no folder is made.
            Assert.False(Directory.Exists("Storage"));
        }
    }
}
