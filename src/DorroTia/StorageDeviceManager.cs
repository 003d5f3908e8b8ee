using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace DorroTia
{
    /// <summary>
    /// Picks a storage device with the selector and watches it. When the device goes away or the
    /// selector comes back without one it raises an event, and the handler's EventResponse says
    /// what happens next: Force and Prompt ask for a device again, None goes on without one.
    /// </summary>
    public class StorageDeviceManager : GameComponent
    {
        public event EventHandler<StorageDeviceEventArgs> DeviceDisconnected;
        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;

        public StorageDevice Device { get; private set; }

        private bool showSelector = true;

        public StorageDeviceManager(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (Device != null && !Device.IsConnected)
            {
                Device = null;
                Respond(DeviceDisconnected);
            }

            if (showSelector)
            {
                showSelector = false;
                Device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(PlayerIndex.One, null, null));
                if (Device == null)
                {
                    Respond(DeviceSelectorCanceled);
                }
            }

            base.Update(gameTime);
        }

        private void Respond(EventHandler<StorageDeviceEventArgs> handler)
        {
            StorageDeviceEventArgs args = new StorageDeviceEventArgs();
            if (handler != null)
            {
                handler(this, args);
            }
            showSelector = args.EventResponse != StorageDeviceSelectorEventResponse.None;
        }
    }
}
