/*
 * Describes one saved game as public fields: a list of players, the time played kept as seconds,
 * minutes and hours alongside a separate gameTime count, the current level's name and the player's
 * position. Constructors and Save take a save slot, a player and XNA storage objects.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using Intelligence;
using TEA;
#endregion

namespace DorroTia

{
    public class SaveFile
    {
        public List<Player> players;
        public int secondsSaved;
        public int minutesSaved;
        public int hoursSaved;
        public int gameTime;
        public string levelName;
        public Vector2 playerPos;

        #region INITIALIZE
        public SaveFile()
        {

        }
        /// <summary>
        /// The container is passed by ref, so the caller's StorageContainer variable itself could
        /// be replaced, not just the object it refers to.
        /// </summary>
        public SaveFile(int slot,Player player,GraphicsDevice device,StorageDeviceManager deviceManager,ref StorageContainer container)
        {
        }
        
        #endregion

        public void Save(int slot,StorageDeviceManager deviceManager,TEA.Menu menu,Player player,ref StorageContainer container)
        {
        }
    }
}
