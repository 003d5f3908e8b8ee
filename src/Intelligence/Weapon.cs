/*
 * Holds one weapon's stats and owns the bullets and explosions it has spawned, updating, pruning
 * and drawing them each frame. Stats come either from built-in defaults or from a tab-separated
 * row of the weapon database. reloadTimer starts at reloadRate and counts down in milliseconds
 * toward zero.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AdventureRpg;

namespace Intelligence
{
    public class Weapon
    {
        public string name;


        /// <summary>
        /// Filled from the second database column, split on '#'; the default constructor leaves it
        /// null.
        /// </summary>
        public string[] lines;


        public Texture2D bulletTex;
        public string bulletTexPath;


        public Texture2D explosionTex;
        public string explosionTexPath;


        public Texture2D iconTex;
        public string iconTexPath;


        public float speed;

        public int attack;
        public int energy;

        public int maxLife;

        public int reloadRate;
        public int reloadTimer;

        public bool piercing;
        public bool blocking;

        public string fireSound;

        public List<Bullet> bullets = new List<Bullet>();
        public List<Explosion> explosions = new List<Explosion>();

        public Weapon()
        {
            name = "Spark";
            bulletTexPath = "Spark";
            attack = 1;
            energy = 10;
            maxLife = 1000;
            speed = 10.0f;
            reloadRate = 300;
            reloadTimer = reloadRate;
            fireSound = "Laser";
        }

        /// <summary>
        /// Reads rows until the first tab-separated field equals filename. The name has to exist,
        /// or ReadLine runs past the end and the following Split throws. After that, the third to
        /// eleventh columns fill the texture path, numbers, flags and sound in that order. Numbers
        /// are parsed in the invariant culture, so a speed of 2.5 reads the same on any locale. The
        /// two flag columns must hold True or False.
        /// </summary>
        public Weapon(string filename)
        {
            using StreamReader reader = new StreamReader("Data/Database/Weapons.txt");

            string line = reader.ReadLine();
            string[] split = line.Split('\t');

            while(split[0] != filename)
            {
                line = reader.ReadLine();
                split = line.Split('\t');
            }

            reader.Close();

            name = split[0];
            lines = split[1].Split('#');
            bulletTexPath = split[2];
            // The icon reuses the bullet texture path.
            iconTexPath = bulletTexPath;

            attack = int.Parse(split[3], System.Globalization.CultureInfo.InvariantCulture);
            energy = int.Parse(split[4], System.Globalization.CultureInfo.InvariantCulture);
            maxLife = int.Parse(split[5], System.Globalization.CultureInfo.InvariantCulture);
            speed = float.Parse(split[6], System.Globalization.CultureInfo.InvariantCulture);
            reloadRate = int.Parse(split[7], System.Globalization.CultureInfo.InvariantCulture);
            reloadTimer = reloadRate;
            piercing = bool.Parse(split[8]);
            blocking = bool.Parse(split[9]);

            fireSound = split[10];
        }

        public void Update(GameTime gametime)
        {
            reloadTimer -= gametime.ElapsedGameTime.Milliseconds;
            // Clamped here, so a long frame cannot leave the timer below zero.
            if(reloadTimer <= 0) { reloadTimer = 0; }

            foreach(Bullet bullet in bullets)
            {
                bullet.Update(gametime);
            }
            // Removing at i and then decrementing re-checks the element that slid into slot i.
            // With two finished bullets, i is 0, the first is removed, i drops to -1, returns to
            // 0, and the second is removed.
            for(int i = 0; i < bullets.Count; i++)
            {
                if(bullets[i].isDone == true)
                {
                    bullets.RemoveAt(i--);
                }
            }

            foreach(Explosion explosion in explosions)
            {
                explosion.Update(gametime);
            }
            // The explosions use the same remove-and-step-back pass, after all of them have been
            // updated.
            for(int i = 0; i < explosions.Count; i++)
            {
                if(explosions[i].isDone == true)
                {
                    explosions.RemoveAt(i--);
                }
            }
        }

        public void Draw(SpriteBatch batch, Camera camera)
        {
            foreach(Bullet bullet in bullets)
            {
                bullet.Draw(batch, camera, bulletTex);
            }

            foreach(Explosion explosion in explosions)
            {
                explosion.Draw(batch, camera, explosionTex);
            }
        }
    }
}
