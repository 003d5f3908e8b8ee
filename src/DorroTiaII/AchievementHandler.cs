using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using TEA;
using AdventureRpg;
using SpaceAdventure;

namespace DorroTiaII {
    public class AchievementHandler {
        public AchievementHandler() {

        }

        /// <summary>
        /// Each achievement is written to its own file named after its handle, holding two lines:
        /// the unlocked flag, then the progress value. Load reads them back in that order.
        /// </summary>
        public void Save(DorroTia.StorageDeviceManager deviceManager, ref StorageContainer container, List<Achievement> achievements) {
            try {
                // Only a container opened here is disposed if this fails.
                container = null;

                //Select storage device
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                //Open a storage container
                IAsyncResult FileResult = device.BeginOpenContainer(Intelligence.Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.
                FileResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(FileResult);

                // Close the wait handle.
                FileResult.AsyncWaitHandle.Close();

                //Path to file
                string achievementPath = Path.Combine(container.DisplayName, "Data/SavedGames/Achievements/");
                // The folder must exist before OpenFile can create files inside it.
                container.CreateDirectory(achievementPath);

                Stream stream;
                StreamWriter writer;
                foreach (Achievement achievement in achievements) {
                    //open file
                    stream = container.OpenFile((achievementPath + achievement.handle + ".tea"), FileMode.OpenOrCreate);
                    writer = new StreamWriter(stream);

                    //save
                    writer.WriteLine(achievement.isUnlocked);
                    writer.WriteLine(achievement.variable);

                    //close file
                    writer.Close();
                }

                // The container has to be disposed for the writes to be committed. The catch
                // disposes it too, so a failed save still releases it, and passes the failure on
                // to the caller.
                container.Dispose();
            }
            catch {
                if (container != null) container.Dispose();
                throw;
            }
        }
        /// <summary>
        /// Fills in the passed achievements in place and returns the same list. An achievement with
        /// no file keeps its current values.
        /// </summary>
        public List<Achievement> Load(DorroTia.StorageDeviceManager deviceManager, ref StorageContainer container, List<Achievement> achievements) {
            //try something
            try {
                // Only a container opened here is disposed if this fails.
                container = null;

                //Select storage device
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                //Open a storage container
                IAsyncResult FileResult = device.BeginOpenContainer(Intelligence.Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.
                FileResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(FileResult);

                // Close the wait handle.
                FileResult.AsyncWaitHandle.Close();

                //Path to file
                string achievementPath = Path.Combine(container.DisplayName, "Data/SavedGames/Achievements/");
                container.CreateDirectory(achievementPath);

                Stream stream;
                StreamReader reader;
                foreach (Achievement achievement in achievements) {
                    //check if the file exists
                    if (container.FileExists(achievementPath + achievement.handle + ".tea")) {
                        //if so, open file
                        stream = container.OpenFile((achievementPath + achievement.handle + ".tea"), FileMode.OpenOrCreate);
                        reader = new StreamReader(stream);

                        //load
                        achievement.isUnlocked = Boolean.Parse(reader.ReadLine());
                        // If either line is missing or malformed, parsing throws and loading stops
                        // there. Achievements already read keep their loaded values.
                        achievement.variable = Int32.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);

                        //close file
                        reader.Close();
                    }
                }

                container.Dispose();
            }
            //if something goes wrong, catch it
            catch {
                if (container != null) container.Dispose();
            }

            return achievements;
        }
        public void Unlock(Achievement achievement) {
            achievement.isUnlocked = true;
        }
        /// <summary>
        /// Returns the last match by handle, or null when none matches.
        /// </summary>
        public Achievement GetAchievement(string name, List<Achievement> achievements) {
            Achievement achievement = null;

            foreach (Achievement a in achievements) {
                if (a.handle == name)
                    achievement = a;
            }

            return achievement;
        }

        /// <summary>
        /// Only one unlock notice is shown at a time. A later unlock replaces the one currently
        /// showing.
        /// </summary>
        Counter counter;
        public void Update(GameTime gametime, List<Achievement> achievements, Sound sound) {
            foreach (Achievement a in achievements) {
                // An achievement unlocks once its progress value reaches its goal. The isUnlocked
                // check makes the sound and notice fire only once.
                if (a.variable >= a.variableGoal && !a.isUnlocked) {
                    sound.PlaySfx("powerup");
                    a.isUnlocked = true;
                    counter = new Counter(a.handle + " Unlocked!", new Vector2(320, 416), Color.White);
                    counter.tex = a.tex;
                }
            }

            if (counter != null) {
                counter.Update(gametime);

                // The notice is dropped once it outlives maxLifeTime, which is 2500 ms for a
                // string counter.
                if (counter.lifetime > counter.maxLifeTime)
                    counter = null;
            }
        }

        public void Draw(SpriteBatch batch, Font font) {
            if (counter != null) {
                counter.DrawLarge(batch, font);
            }
        }
    }
}
