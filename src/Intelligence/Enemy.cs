/*
 * Runs one enemy in a tile-based 2D level. It is built either from explicit arguments or from the
 * first matching row of a tab-separated enemy table, then loads its run and idle textures and
 * picks a hitbox shape from its behavior. Each frame, Update patrols by probing nearby tiles
 * through Level.GetCollision and pauses before turning when blocked. It fires its weapon when the
 * reload timer is zero and takes damage from any passed-in bullet that overlaps its bounds. The
 * waitTime field links Update and Draw: Update sets and counts it down, and Draw reads it to show
 * the idle pose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Intelligence
{
    public class Enemy
    {
        /// <summary>
        /// Seconds an enemy stands still at an obstacle or edge before reversing; Update subtracts
        /// frame time in seconds from waitTime, which starts at this value.
        /// </summary>
        private const float MaxWaitTime = 0.5f;

        /// <summary>
        /// Selects both the patrol rule in Update and the hitbox shape in LoadContent; Floor is the
        /// enum default, so an enemy given no explicit behavior patrols as Floor.
        /// </summary>
        public enum Behavior
        {
            Floor,
            Wall,
            Flying,
        }

        //Data variables
        public int hp;
        /// <summary>
        /// When true, Update skips movement, firing and damage and Draw skips the body, but the
        /// weapon is still updated and drawn so bullets in flight carry on.
        /// </summary>
        public bool isDone;
        public bool isBoss;
        /// <summary>
        /// Set to true in Update when Position lies within a box reaching 800 left, 1600 right, 600
        /// above and 1200 below camera.pos.
        /// </summary>
        public bool isOnScreen;
        public Weapon weapon;
        public Behavior behavior;

        private Level level;
        public Level Level
        {
            get { return level; }
        }
        private Vector2 position;
        public Vector2 Position
        {
            get { return position; }
        }
        private FaceDirection direction = FaceDirection.Left;
        public float MoveSpeed = 128.0f;
        private Rectangle localBounds;
        public Rectangle BoundingRectangle
        {
            get
            {
                // The frame's top-left corner is Position minus the sprite origin, rounded to
                // whole pixels, and localBounds then offsets into that frame. E.g. Position
                // (100.4, 200), origin (32, 64) and localBounds at (21, 7) give left 68 + 21 = 89
                // and top 136 + 7 = 143.
                int left = (int)Math.Round(Position.X - sprite.Origin.X) + localBounds.X;
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;
                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }

        // Animations
        private Animation runAnimation;
        private Animation idleAnimation;

        // Sprite
        private AnimationPlayer sprite;

        // How long to wait before turning around
        private float waitTime;

        /// <summary>
        /// Builds an enemy with 5 hp and the given weapon; behavior stays Floor, MoveSpeed stays
        /// 128 and isBoss stays false. The weapon is assigned before LoadContent because
        /// LoadContent loads the weapon's bullet and explosion textures.
        /// </summary>
        public Enemy(Level level, Vector2 position, string spriteSet, Weapon eWeapon)
        {
            this.level = level;
            this.position = position;

            hp = 5;
            weapon = eWeapon;

            LoadContent(spriteSet);
        }

        //For prewritten enemies
        public Enemy(Level level, Vector2 position, string spriteSet)
        {
            this.level = level;
            this.position = position;

            using System.IO.StreamReader reader = new System.IO.StreamReader("Data/Database/Enemies.txt");
            // Scans Enemies.txt line by line from the top until the first tab-separated column
            // equals spriteSet, so the first matching row wins; spriteSet is only a lookup key
            // here, and the texture folder comes from column 6.
            string line = reader.ReadLine();
            string[] dat = line.Split('\t');

            while (dat[0] != spriteSet)
            {
                line = reader.ReadLine();
                dat = line.Split('\t');
            }
            reader.Close();

            // Row columns are 1 hp, 2 move speed, 3 weapon name (empty for none), 4 behavior code,
            // 5 boss flag and 6 sprite folder; numbers are parsed with the invariant culture, so a
            // dot is the decimal separator.
            hp = int.Parse(dat[1], System.Globalization.CultureInfo.InvariantCulture);
            MoveSpeed = float.Parse(dat[2], System.Globalization.CultureInfo.InvariantCulture);

            if (dat[3] != "") weapon = new Weapon(dat[3]);
            else weapon = null;

            // Codes 0, 1 and 2 map to Floor, Wall and Flying; any other value leaves behavior at
            // its default, Floor.
            int behaviorCode = int.Parse(dat[4], System.Globalization.CultureInfo.InvariantCulture);
            if (behaviorCode == 0) behavior = Behavior.Floor;
            if (behaviorCode == 1) behavior = Behavior.Wall;
            if (behaviorCode == 2) behavior = Behavior.Flying;

            // bool.Parse accepts True or False in any letter case and throws on anything else.
            isBoss = bool.Parse(dat[5]);

            // Behavior is set before this call so that LoadContent picks the matching hitbox.
            LoadContent(dat[6]);
        }

        /// <summary>
        /// Loads Run and Idle strips from Sprites/&lt;set&gt;/, looping at 0.1 and 0.15 seconds per
        /// frame, and starts in idle. It then loads the weapon's textures and sizes localBounds
        /// from the idle frame for the current behavior.
        /// </summary>
        public void LoadContent(string spriteSet)
        {
            spriteSet = "Sprites/" + spriteSet + "/";
            runAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Run"), 0.1f, true);
            idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 0.15f, true);
            sprite.PlayAnimation(idleAnimation);

            if (weapon != null)
            {
                // Bullet and explosion textures share one name, bulletTexPath, looked up in two
                // different folders.
                weapon.bulletTex = level.Content.Load<Texture2D>("Sprites/Particles/" + weapon.bulletTexPath);
                weapon.explosionTex = level.Content.Load<Texture2D>("Sprites/Particles/Explosions/" + weapon.bulletTexPath);
            }

            // Floor and Flying get a narrow box: 35% of the frame width wide and centred, with a
            // height of 90% of the frame width, anchored to the frame bottom. With a 64 by 64
            // frame this gives width 22, left 21, height 57 and top 7.
            if (behavior == Behavior.Floor)
            {
                int width = (int)(idleAnimation.FrameWidth * 0.35);
                int left = (idleAnimation.FrameWidth - width) / 2;
                int height = (int)(idleAnimation.FrameWidth * 0.9);
                int top = idleAnimation.FrameHeight - height;
                localBounds = new Rectangle(left, top, width, height);
            }
            // Wall keeps the same height but widens to 90%: with a 64-wide frame, width is 57 and
            // left is 3.
            if (behavior == Behavior.Wall)
            {
                int width = (int)(idleAnimation.FrameWidth * 0.9);
                int left = (idleAnimation.FrameWidth - width) / 2;
                int height = (int)(idleAnimation.FrameWidth * 0.9);
                int top = idleAnimation.FrameHeight - height;
                localBounds = new Rectangle(left, top, width, height);
            }
            if (behavior == Behavior.Flying)
            {
                int width = (int)(idleAnimation.FrameWidth * 0.35);
                int left = (idleAnimation.FrameWidth - width) / 2;
                int height = (int)(idleAnimation.FrameWidth * 0.9);
                int top = idleAnimation.FrameHeight - height;
                localBounds = new Rectangle(left, top, width, height);
            }
        }

        /// <summary>
        /// Each call advances one frame: patrol and fire by behavior, then apply hits from every
        /// bullet of the given weapons, then update the enemy's own weapon whether or not the enemy
        /// is done.
        /// </summary>
        public void Update(GameTime gameTime, List<Weapon> weapons, Random rand, TEA.Sound sound, Camera camera)
        {
            if (!isDone)
            {
                if (position.X > camera.pos.X - 800
                    && position.X < camera.pos.X + 1600
                    && position.Y > camera.pos.Y - 600
                    && position.Y < camera.pos.Y + 1200)
                {
                    isOnScreen = true;
                }

                //Patrol
                if (behavior == Behavior.Floor)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    //Calc tile position
                    float x = Position.X + localBounds.Width / 2 * (int)direction;
                    // Probes the column just behind the leading edge so that tileX + direction is
                    // the tile the edge is entering. E.g. Position.X 100, box width 35, direction
                    // 1 and tile width 40 give x = 100 + 17 = 117, floor(117 / 40) = 2, tileX = 1
                    // and a probed column of 2.
                    int tileX = (int)Math.Floor(x / Tile.Width) - (int)direction;
                    int tileY = (int)Math.Floor(Position.Y / Tile.Height);

                    // While waiting, the enemy does not move; the frame that brings waitTime to
                    // zero reverses direction, and the next frame probes the new way.
                    if (waitTime > 0)
                    {
                        waitTime = Math.Max(0, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            direction = (FaceDirection)(-(int)direction);
                        }
                    }
                    else if (Level.GetCollision(tileX + (int)direction, tileY - 1) == TileCollision.Impassable ||
                        Level.GetCollision(tileX + (int)direction, tileY) == TileCollision.Passable)
                    {
                        // The enemy counts as blocked when the row above the feet ahead is solid
                        // or the feet row ahead is open, i.e. a wall or a drop; waiting starts
                        // here instead of an immediate turn.
                        waitTime = MaxWaitTime;
                    }
                    else
                    {
                        // Speed is in pixels per second scaled by frame time, so 128 at 1/60 s
                        // moves about 2.13 pixels.
                        Vector2 move = new Vector2((int)direction * MoveSpeed * elapsed, 0);
                        position += move;
                    }

                    //Attack
                    if (weapon != null && weapon.reloadTimer == 0)
                    {
                        // Fires horizontally the way the enemy faces, from 48 pixels plus half the
                        // bullet texture height above Position.
                        weapon.bullets.Add(new Bullet(
                            position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(weapon.speed * (int)direction, 0), weapon.maxLife, weapon.attack, (int)direction));

                        // The next delay is drawn from reloadRate to 2 * reloadRate - 1, so 60
                        // gives 60 to 119; a reloadRate of zero gives zero, and a negative
                        // reloadRate makes Random.Next throw.
                        weapon.reloadTimer = weapon.reloadRate + rand.Next(weapon.reloadRate);

                        // Sound plays only inside a box half the size of the activity box: 400
                        // left, 800 right, 300 above and 600 below camera.pos.
                        if (position.X > camera.pos.X - 400
                        && position.X < camera.pos.X + 800
                        && position.Y > camera.pos.Y - 300
                        && position.Y < camera.pos.Y + 600)
                        {
                            sound.PlaySfx(weapon.fireSound);
                        }
                    }
                }

                //Patrol
                if (behavior == Behavior.Wall)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    //Calc tile position
                    // The direction runs along Y here, so the column is the enemy's own one.
                    int tileX = (int)Math.Floor(Position.X / Tile.Width);
                    int tileY = (int)Math.Floor(Position.Y / Tile.Height);

                    if (waitTime > 0)
                    {
                        waitTime = Math.Max(0, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            direction = (FaceDirection)(-(int)direction);
                        }
                    }
                    else if (Level.GetCollision(tileX, tileY - 1 + (int)direction) == TileCollision.Impassable ||
                        Level.GetCollision(tileX - 1, tileY + (int)direction) == TileCollision.Passable &&
                        Level.GetCollision(tileX + 1, tileY + (int)direction) == TileCollision.Passable)
                    {
                        // The condition reads as A || (B && C) because && binds tighter. It stops
                        // if the next tile along the climb is solid, or if both side columns of
                        // that row are open, leaving nothing to cling to.
                        waitTime = MaxWaitTime;
                    }
                    else
                    {
                        // Wall movement is vertical only; the sign of direction picks up or down.
                        Vector2 move = new Vector2(0, (int)direction * MoveSpeed * elapsed);
                        position += move;
                    }

                    //Attack
                    if (weapon != null && weapon.reloadTimer == 0)
                    {
                        // Fires right, left or both wherever the side tile one row up is open, so
                        // one shot may yield two bullets or none. The reload timer resets either
                        // way, and the sound may still play.
                        if (Level.GetCollision(tileX + 1, tileY - 1) == TileCollision.Passable)
                            weapon.bullets.Add(new Bullet(
                                position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(weapon.speed, 0), weapon.maxLife, weapon.attack, 1));
                        if (Level.GetCollision(tileX - 1, tileY - 1) == TileCollision.Passable)
                            weapon.bullets.Add(new Bullet(
                                position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(-weapon.speed, 0), weapon.maxLife, weapon.attack, -1));

                        weapon.reloadTimer = weapon.reloadRate + rand.Next(weapon.reloadRate);

                        if (position.X > camera.pos.X - 400
                        && position.X < camera.pos.X + 800
                        && position.Y > camera.pos.Y - 300
                        && position.Y < camera.pos.Y + 600)
                        {
                            sound.PlaySfx(weapon.fireSound);
                        }
                    }
                }

                //Patrol
                if (behavior == Behavior.Flying)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    //Calc tile position
                    float x = Position.X + localBounds.Width / 2 * (int)direction;
                    int tileX = (int)Math.Floor(x / Tile.Width) - (int)direction;
                    int tileY = (int)Math.Floor(Position.Y / Tile.Height);

                    if (waitTime > 0)
                    {
                        waitTime = Math.Max(0, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            direction = (FaceDirection)(-(int)direction);
                        }
                    }
                    else if (Level.GetCollision(tileX + (int)direction, tileY - 1) == TileCollision.Impassable)
                    {
                        // Flying uses the Floor probe but only checks for a wall ahead, never for
                        // ground, so it crosses gaps.
                        waitTime = MaxWaitTime;
                    }
                    else
                    {
                        Vector2 move = new Vector2((int)direction * MoveSpeed * elapsed, 0);
                        position += move;
                    }

                    //Attack
                    if (weapon != null && weapon.reloadTimer == 0)
                    {
                        // Picks one of four axes at random: 0 is right, 1 is left, 2 is +Y and 3
                        // is -Y. The last Bullet argument stays the facing direction whichever way
                        // the bullet travels.
                        int dir = rand.Next(4);

                        if (dir == 0)
                            weapon.bullets.Add(new Bullet(
                                position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(weapon.speed, 0), weapon.maxLife, weapon.attack, (int)direction));
                        if (dir == 1)
                            weapon.bullets.Add(new Bullet(
                                position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(-weapon.speed, 0), weapon.maxLife, weapon.attack, (int)direction));
                        if (dir == 2)
                            weapon.bullets.Add(new Bullet(
                                position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(0, weapon.speed), weapon.maxLife, weapon.attack, (int)direction));
                        if (dir == 3)
                            weapon.bullets.Add(new Bullet(
                                position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(0, -weapon.speed), weapon.maxLife, weapon.attack, (int)direction));

                        weapon.reloadTimer = weapon.reloadRate + rand.Next(weapon.reloadRate);

                        if (position.X > camera.pos.X - 400
                        && position.X < camera.pos.X + 800
                        && position.Y > camera.pos.Y - 300
                        && position.Y < camera.pos.Y + 600)
                        {
                            sound.PlaySfx(weapon.fireSound);
                        }
                    }
                }

                // If taking damage from bullets
                foreach(Weapon weapon in weapons)
                {
                    // Here weapon is the loop variable, shadowing the field, so explosions are
                    // added to the weapon that fired the bullet rather than to this enemy's own.
                    foreach(Bullet bullet in weapon.bullets)
                    {
                        if (bullet.collision.Intersects(this.BoundingRectangle))
                        {
                            // hp is clamped at zero, so a hit with attack 3 on 2 hp leaves 0.
                            hp -= bullet.attack;
                            if (hp <= 0) hp = 0;

                            // The bullet is flagged done, and four explosions burst from its
                            // position along +Y, -Y, +X and -X at speed 5.
                            bullet.isDone = true;
                            weapon.explosions.Add(new Explosion(bullet.pos, new Vector2(0, 5)));
                            weapon.explosions.Add(new Explosion(bullet.pos, new Vector2(0, -5)));
                            weapon.explosions.Add(new Explosion(bullet.pos, new Vector2(5, 0)));
                            weapon.explosions.Add(new Explosion(bullet.pos, new Vector2(-5, 0)));
                        }
                    }
                }
            }

            // Runs even when isDone, so bullets already fired keep flying.
            if (weapon != null)
            {
                weapon.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the body unless the enemy is done, then always draws the weapon's bullets; player
        /// is passed by ref but only read here.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Camera camera, ref Player player)
        {
            if (!isDone)
            {
                // Stop running when the game is paused or before turning around.
                if (!player.IsAlive || Level.ReachedExit || waitTime > 0.0f)
                {
                    sprite.PlayAnimation(idleAnimation);
                }
                else
                {
                    sprite.PlayAnimation(runAnimation);
                }

                // Draw facing the way the enemy is moving.
                if (behavior == Behavior.Floor)
                {
                    // A positive direction draws the texture mirrored, and a negative one draws it
                    // as is.
                    SpriteEffects flip = direction > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                    sprite.DrawNonPlayer(gameTime, spriteBatch, Position, flip, camera);
                }
                if (behavior == Behavior.Wall)
                {
                    float x = Position.X + localBounds.Width / 2 * (int)direction;
                    int tileX = (int)Math.Floor(x / Tile.Width) - (int)direction;
                    int tileY = (int)Math.Floor(Position.Y / Tile.Height);
                    SpriteEffects flip = SpriteEffects.None;

                    // Wall enemies face the open side of the row above rather than their
                    // direction. If both sides are open, the later check wins and the sprite is
                    // mirrored; if neither is open, it stays unmirrored.
                    if (Level.GetCollision(tileX + 1, tileY - 1) == TileCollision.Passable)
                        flip = SpriteEffects.None;
                    if (Level.GetCollision(tileX - 1, tileY - 1) == TileCollision.Passable)
                        flip = SpriteEffects.FlipHorizontally;

                    sprite.DrawNonPlayer(gameTime, spriteBatch, Position, flip, camera);
                }
                if (behavior == Behavior.Flying)
                {
                    SpriteEffects flip = direction > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                    sprite.DrawNonPlayer(gameTime, spriteBatch, Position, flip, camera);
                }
            }

            if (weapon != null)
            {
                weapon.Draw(spriteBatch, camera);
            }
        }
    }
}
