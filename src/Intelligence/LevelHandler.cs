/*
 * Copies saved per-map data between a working MapData folder and numbered slot folders inside the
 * game's storage container, and can empty the working folder. The constructor lists map names from
 * the Data/Maps folder on disk. The save and load methods use that list to choose which map files
 * to copy, two per map, with _G and _E suffixes. Each method shows the device selector, opens the
 * container synchronously, does its file work, then disposes the container and hands it back
 * through the ref parameter.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;

using TEA;


using DorroTia;

using SpaceAdventure;

namespace Intelligence
{
	public class LevelHandler
	{
		/// <summary>
		/// Map names without folder or .txt extension; for example, "Data/Maps/cave.txt" becomes
		/// "cave".
		/// </summary>
		public string[] maps;
		
		public LevelHandler ()
		{
			maps = Directory.GetFiles("Data/Maps/");
			
			for (int i = 0; i < maps.Length; i++)
			{
				// Replace removes ".txt" wherever it occurs in the path, not only at its end.
				maps[i] = maps[i].Replace(".txt", "");
				maps[i] = maps[i].Replace("Data/Maps/", "");
			}
		
		}


        /// <summary>
        /// Snapshots the working map data into the slot folder MapData_&lt;slot&gt;. It empties the
        /// slot folder first, then copies each listed map's files from MapData, so maps absent from
        /// the working folder are absent from the slot too.
        /// </summary>
        public void PermSaveObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // EndShowSelector is called straight away, so this blocks until the selector returns a
            // device.
            IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
            StorageDevice device = StorageDevice.EndShowSelector(result);

            IAsyncResult r = device.BeginOpenContainer(Main.storagePath, null, null);

            // Wait for the WaitHandle to become signaled.
            r.AsyncWaitHandle.WaitOne();

            container = device.EndOpenContainer(r);

            // Close the wait handle.
            r.AsyncWaitHandle.Close();

            // Both folders sit under the container's display name. They are created before the
            // listing below, so GetFileNames has a folder to read.
            string saveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
            string slotDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData_" + slot + "/");
            container.CreateDirectory(saveDirectory);
            container.CreateDirectory(slotDirectory);

            // Only the slot folder is cleared; the working folder is the source and is left as it
            // is.
            string[] files = container.GetFileNames(slotDirectory);

            // Delete all files in the save directory.
            foreach (string file in files)
            {
                container.DeleteFile(file);
            }

            foreach (string map in maps)
            {
                // The _G file decides whether a map is copied; its _E file is copied along with
                // it.
                if (container.FileExists(saveDirectory + map + "_G.tea"))
                {
                    Stream stream = container.OpenFile(saveDirectory + map + "_G.tea", FileMode.OpenOrCreate);
                    Stream stream2 = container.CreateFile(slotDirectory + map + "_G.tea");
                    StreamReader rdr = new StreamReader(stream);
                    StreamWriter writer = new StreamWriter(stream2);

                    // The copy goes line by line through WriteLine, so it ends with a line break
                    // even if the source did not.
                    while (!rdr.EndOfStream)
                    {
                        writer.WriteLine(rdr.ReadLine());
                    }

                    rdr.Close();
                    writer.Close();
                    stream.Close();
                    stream2.Close();

                    // With OpenOrCreate, a missing _E file is created empty in the working folder
                    // and copied as an empty file.
                    stream = container.OpenFile(saveDirectory + map + "_E.tea", FileMode.OpenOrCreate);
                    stream2 = container.CreateFile(slotDirectory + map + "_E.tea");
                    rdr = new StreamReader(stream);
                    writer = new StreamWriter(stream2);

                    while (!rdr.EndOfStream)
                    {
                        writer.WriteLine(rdr.ReadLine());
                    }

                    rdr.Close();
                    writer.Close();
                    stream.Close();
                    stream2.Close();
                }
            }

            // The container is disposed here, but the caller's variable still refers to it through
            // ref.
            container.Dispose();
        }

        /// <summary>
        /// Reverse of PermSaveObjectData. It empties the working MapData folder, then copies each
        /// listed map's files from MapData_&lt;slot&gt; into it, so the working folder ends up
        /// matching the slot.
        /// </summary>
        public void PermLoadObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
            StorageDevice device = StorageDevice.EndShowSelector(result);

            IAsyncResult r = device.BeginOpenContainer(Main.storagePath, null, null);

            // Wait for the WaitHandle to become signaled.
            r.AsyncWaitHandle.WaitOne();

            container = device.EndOpenContainer(r);

            // Close the wait handle.
            r.AsyncWaitHandle.Close();

            string saveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
            string slotDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData_" + slot + "/");
            container.CreateDirectory(saveDirectory);
            container.CreateDirectory(slotDirectory);

            // Working files are deleted even when the slot holds nothing, so loading an empty slot
            // leaves no map data at all.
            string[] files = container.GetFileNames(saveDirectory);

            // Delete all files in the save directory.
            foreach (string file in files)
            {
                container.DeleteFile(file);
            }

            foreach (string map in maps)
            {
                if (container.FileExists(slotDirectory + map + "_G.tea"))
                {
                    Stream stream = container.OpenFile(slotDirectory + map + "_G.tea", FileMode.Open);
                    Stream stream2 = container.CreateFile(saveDirectory + map + "_G.tea");
                    StreamReader rdr = new StreamReader(stream);
                    StreamWriter writer = new StreamWriter(stream2);

                    while (!rdr.EndOfStream)
                    {
                        writer.WriteLine(rdr.ReadLine());
                    }

                    rdr.Close();
                    writer.Close();
                    stream.Close();
                    stream2.Close();

                    // Both reads use FileMode.Open, so a slot that has a _G file but no _E file
                    // throws here, after the _G copy has been written.
                    stream = container.OpenFile(slotDirectory + map + "_E.tea", FileMode.Open);
                    stream2 = container.CreateFile(saveDirectory + map + "_E.tea");
                    rdr = new StreamReader(stream);
                    writer = new StreamWriter(stream2);

                    while (!rdr.EndOfStream)
                    {
                        writer.WriteLine(rdr.ReadLine());
                    }

                    rdr.Close();
                    writer.Close();
                    stream.Close();
                    stream2.Close();
                }
            }

            container.Dispose();
        }

        /// <summary>
        /// Deletes every file in the working MapData folder and makes sure the folder exists
        /// afterwards. The numbered slot folders are left untouched.
        /// </summary>
        public void PermEmptyObjectData(StorageDeviceManager deviceManager, ref StorageContainer container)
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

                string saveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");

                // The listing only runs if the folder exists. CreateDirectory then leaves the
                // folder in place either way for later copies.
                if (container.DirectoryExists(saveDirectory))
                {
                    string[] files = container.GetFileNames(saveDirectory);

                    // Delete all files in the save directory.
                    foreach (string file in files)
                    {
                        container.DeleteFile(file);
                    }
                }
                container.CreateDirectory(saveDirectory);

                container.Dispose();
            }
            catch
            {
                // Any failure is swallowed, so a new game still starts without a storage device.
                // Before the container opens there may be none to dispose.
                if (container != null) container.Dispose();
            }
        }

	}
}
