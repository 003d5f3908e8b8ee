/*
 * Holds save-slot state and reads and writes a player's save as one plain text file per slot,
 * system_<slot>.tea, with one value per line. Save writes the fields in a fixed order. Load reads
 * them back in that order into the player, the menu, credits and Main.screenSize. LoadSaveFiles
 * reads only what a slot summary needs, skipping the other lines by count. Adding, removing or
 * reordering a line in Save shifts every later field in both readers. Each call opens and disposes
 * its own storage container.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;


using DorroTia;
using TEA;
using Intelligence;

namespace SpaceAdventure
{
    public class System
    {
        /// <summary>
        /// Saved with the slot and restored by Load.
        /// </summary>
        public int credits;

        /// <summary>
        /// One entry per slot, indexed by slot number 0 to 4. Load writes the level name into the
        /// entry for its slot.
        /// </summary>
        public List<SaveFile> saveFiles;

        public Texture2D titleTex;
        public Texture2D windowTex;
        public Texture2D cursorTex;

        public int seconds;
        public int minutes;
        public int hours;
        
        public System()
	    {
            saveFiles = new List<SaveFile>();

            // Five slots, matching the loop count in LoadSaveFiles.
            for (int i = 0; i < 5; i++)
            {
                saveFiles.Add(new SaveFile());
            }
	    }

        public void DrawCursor(SpriteBatch batch, Rectangle size)
        {
            // Tints the cursor texture with an alpha of 150 out of 255.
            batch.Draw(cursorTex, size, new Color(255, 255, 255, 150));
        }

        /// <summary>
        /// Writes 22 lines to the slot file for pos, in the order below. CreateFile is used, so any
        /// earlier file for that slot is replaced.
        /// </summary>
        public void Save(int pos, Menu menu, Player player, string levelName, ref StorageContainer container, StorageDeviceManager deviceManager)
        {
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult r = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.
                r.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(r);

                // Close the wait handle.
                r.AsyncWaitHandle.Close();

                string saveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");

                if (!container.DirectoryExists(saveDirectory))
                {
                    container.CreateDirectory(saveDirectory);
                }

                using Stream stream = container.CreateFile(saveDirectory + "system_" + pos + ".tea");
                StreamWriter writer = new StreamWriter(stream);

                writer.WriteLine(player.name);
                writer.WriteLine(levelName);
                // Position is truncated to whole numbers (12.7 is saved as 12), because Load
                // parses these lines as integers.
                writer.WriteLine((int)player.Position.X);
                writer.WriteLine((int)player.Position.Y);
                writer.WriteLine(player.hp);
                writer.WriteLine(player.maxHp);
                writer.WriteLine(player.ep);
                writer.WriteLine(player.maxEp);
                // Written in the invariant culture, as Load parses them.
                writer.WriteLine(player.MaxMoveSpeed.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(player.JumpLaunchVelocity.ToString(CultureInfo.InvariantCulture));

                string weapons = "";

                foreach (Weapon weapon in player.weapons)
                {
                    // Names are joined with #. For example, weapons a and b give "a#b#", which is
                    // trimmed to "a#b" below. A name that contains # would come back as two
                    // weapons.
                    weapons = weapons + weapon.name + "#";
                }

                // This drops the trailing "#". With no weapons the line stays empty, which Load
                // reads back as an empty weapon list.
                if (weapons != "")
                    weapons = weapons.Substring(0, weapons.Length - 1); 

                writer.WriteLine(weapons);
                writer.WriteLine(menu.seconds_played);
                writer.WriteLine(menu.minutes_played);
                writer.WriteLine(menu.hours_played);
                writer.WriteLine(credits);
                writer.WriteLine(menu.playerColor.R);
                writer.WriteLine(menu.playerColor.G);
                writer.WriteLine(menu.playerColor.B);
                writer.WriteLine(Main.screenSize.X);
                writer.WriteLine(Main.screenSize.Y);
                writer.WriteLine(Main.screenSize.Width);
                writer.WriteLine(Main.screenSize.Height);
                // Closing the writer flushes its buffer into the stream before the stream itself
                // is closed.
                writer.Close();

                stream.Close();

                container.Dispose();
            }
            catch
            {
                // The failure is passed on, so the caller does not take the slot as saved.
                if (container != null) container.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Restores a slot into the given player, menu, credits and Main.screenSize, reading the
        /// lines in the order Save wrote them. pos must also be a valid index into saveFiles,
        /// because the level name is stored there.
        /// </summary>
        public void Load(int pos, Menu menu, ref Player player, ref StorageContainer container, StorageDeviceManager deviceManager)
        {
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult r = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.
                r.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(r);

                // Close the wait handle.
                r.AsyncWaitHandle.Close();

                string saveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");

                container.CreateDirectory(saveDirectory);

                // Open, not OpenOrCreate: a slot that was never saved leaves no empty file behind.
                using Stream stream = container.OpenFile(saveDirectory + "system_" + pos + ".tea", FileMode.Open);
                StreamReader rdr = new StreamReader(stream);

                player.name = rdr.ReadLine();
                this.saveFiles[pos].levelName = rdr.ReadLine();
                // These coordinates are whole numbers, as written by Save.
                player.Position = new Vector2(Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture), Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture));
                player.hp = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                player.maxHp = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                player.ep = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                player.maxEp = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                player.MaxMoveSpeed = float.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                player.JumpLaunchVelocity = float.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                
                player.weapons = new List<Weapon>();
                // ReadLine returns null at the end of the file, so a file cut short before this
                // line fails here and goes to the catch.
                string[] weaponsStr = rdr.ReadLine().Split('#');
                foreach (string str in weaponsStr)
                {
                    // Skips the single empty entry that Split returns for an empty line.
                    if (str != null && str != "")
                        player.weapons.Add(new Weapon(str));
                }

                menu.seconds_played = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                menu.minutes_played = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                menu.hours_played = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                credits = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                menu.playerColor = new Color(Byte.Parse(rdr.ReadLine()), Byte.Parse(rdr.ReadLine()), Byte.Parse(rdr.ReadLine()));
                // These write straight into the shared Main.screenSize, so the saved screen
                // rectangle replaces the current one.
                Main.screenSize.X = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                Main.screenSize.Y = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                Main.screenSize.Width = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                Main.screenSize.Height = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                 
                rdr.Close();

                stream.Close();

                container.Dispose();
            }
            catch
            {
                // The failure is passed on, so the caller does not play on with a half-loaded
                // player.
                if (container != null) container.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the five slot summaries from storage, opening the container separately for each
        /// slot. A missing file leaves a blank SaveFile. A failure in one slot sets its gameTime to
        /// 0 and moves on to the next slot.
        /// </summary>
        public void LoadSaveFiles(ref StorageContainer container, StorageDeviceManager deviceManager)
        {
            saveFiles = new List<SaveFile>();


            for (int i = 0; i < 5; i++)
            {
                try
                {
                    // Added first, so saveFiles[i] exists when the catch below resets it.
                    saveFiles.Add(new SaveFile());

                    IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                    StorageDevice device = StorageDevice.EndShowSelector(result);

                    IAsyncResult r = device.BeginOpenContainer(Main.storagePath, null, null);

                    // Wait for the WaitHandle to become signaled.
                    r.AsyncWaitHandle.WaitOne();

                    container = device.EndOpenContainer(r);

                    // Close the wait handle.
                    r.AsyncWaitHandle.Close();

                    string saveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");

                    if (!container.DirectoryExists(saveDirectory))
                    {
                        container.CreateDirectory(saveDirectory);
                    }

                    if (container.FileExists(saveDirectory + "system_" + i + ".tea"))
                    {
                        using Stream stream = container.OpenFile(saveDirectory + "system_" + i + ".tea", FileMode.Open);
                        StreamReader rdr = new StreamReader(stream);

                        rdr.ReadLine();
                        saveFiles[i].levelName = rdr.ReadLine();
                        saveFiles[i].playerPos = new Vector2(Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture), Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture));

                        rdr.ReadLine();
                        rdr.ReadLine();
                        rdr.ReadLine();
                        rdr.ReadLine();
                        rdr.ReadLine();
                        rdr.ReadLine();
                        rdr.ReadLine();

                        saveFiles[i].secondsSaved = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                        saveFiles[i].minutesSaved = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                        saveFiles[i].hoursSaved = Int32.Parse(rdr.ReadLine(), CultureInfo.InvariantCulture);
                        // gameTime keeps only the hours; for example, 2 h 45 min gives 2.
                        saveFiles[i].gameTime = saveFiles[i].hoursSaved;
                       
                        rdr.Close();

                        stream.Close();
                    }

                    // Disposed on every pass, so each slot reopens the container from scratch.
                    container.Dispose();
                }
                catch
                {
                    saveFiles[i].gameTime = 0;
                    if (container != null) container.Dispose();
                }
            }
        }
    }
}
