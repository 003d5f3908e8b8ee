using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DorroTiaII;
using TEA;

namespace Intelligence
{
    /// <summary>
    /// Holds one controllable character: physics state, weapons, hp and ep, and the invincibility
    /// flash and its colour.
    /// </summary>
    public class Player
    {
        // Animations
        public Animation idleAnimation;
        public Animation runAnimation;
        public Animation jumpAnimation;
        public Animation celebrateAnimation;
        public Animation dieAnimation;
        public SpriteEffects flip = SpriteEffects.None;
        public AnimationPlayer sprite;

        public List<Weapon> weapons = new List<Weapon>();
        public int selectedWeapon;
        public int weaponDirection = 1;

        public Texture2D hpBar;

        // HP & EP
        public string name;
        public int hp;
        public int maxHp;
        public int ep;
        public int maxEp;

        /// <summary>
        /// Hit lasts only while invincibleTimer is above zero; UpdateFlash returns it to Normal.
        /// </summary>
        public enum CurrentState
        {
            Normal,
            Hit
        }
        public Color flashColor = Color.White;
        public CurrentState currentState;
        /// <summary>
        /// Both timers are in milliseconds and are floored at zero.
        /// </summary>
        public int invincibleTimer = 0;
        public int flashTimer = 0;

        // Physics state
        public bool IsAlive
        {
            get { return isAlive; }
        }
        bool isAlive;

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        Vector2 position;

        // The player's previous bottom edge
        float previousBottom;

        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        Vector2 velocity;

        public bool IsOnGround
        {
            get { return isOnGround; }
        }
        bool isOnGround;

        /// <summary>
        /// Gets a rectangle which bounds this player in world space.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                // Position minus the sprite origin is the frame's top-left corner, and localBounds
                // is measured from that corner.
                int left = (int)Math.Round(Position.X - sprite.Origin.X) + localBounds.X;
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }

        public Rectangle EventRectangle
        {
            get
            {
                // The event area is 256 pixels wide, centred on Position.X and not adjusted by the
                // sprite origin. A player at X 500 covers 372 to 628; top and height match
                // BoundingRectangle.
                int left = (int)Math.Round(Position.X - 128);
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, 256, localBounds.Height);
            }
        }

        public float MaxMoveSpeed = 350f;
        const float MoveStickScale = 1.0f;

        /// <summary>
        /// Negative because screen Y grows downward.
        /// </summary>
        public float JumpLaunchVelocity = -2000.0f;
        public const float MoveAcceleration = 14000.0f;
        public const float GroundDragFactor = 0.85f;
        public const float AirDragFactor = 0.85f;
        /// <summary>
        /// Seconds.
        /// </summary>
        public const float MaxJumpTime = 0.95f;
        public const float GravityAcceleration = 3500.0f;
        public const float MaxFallSpeed = 400.0f;
        public const float JumpControlPower = 0.14f;
        public const Buttons JumpButton = Buttons.A;
        public const Buttons FireButton = Buttons.X;
        public const Buttons ActionButton = Buttons.Y;
        public const Buttons SwitchButton = Buttons.RightShoulder;

        float movement;
        bool isJumping;
        bool wasJumping;
        float jumpTime;
        public Rectangle localBounds;

        /// <summary>
        /// Constructors. Only initializes the player's name, hp, and ep values.
        /// </summary>
        public Player()
        {
            // This constructor does not call Reset, so isAlive stays false and position stays zero
            // until Reset is called.
            name = "Sol";
            maxHp = 5;
            hp = maxHp;
            maxEp = 10;
            ep = maxEp;
        }

        public Player(Vector2 position)
        {
            name = "Sol";
            maxHp = 5;
            hp = maxHp;
            maxEp = 10;
            ep = maxEp;
            Reset(position);
        }

        /// <summary>
        /// Resets the player to life.
        /// </summary>
        /// <param name="position">The position to come to life at.</param>
        public void Reset(Vector2 position)
        {
            Position = position;
            Velocity = Vector2.Zero;
            isAlive = true;
            sprite.PlayAnimation(idleAnimation);

        }

        /// <summary>
        /// Updates the timers and colors for invincibility flashing on the player.
        /// </summary>
        /// <param name="gametime">The current game time.</param>
        public void UpdateFlash(GameTime gametime)
        {
            invincibleTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (invincibleTimer <= 0)
            {
                invincibleTimer = 0;
            }

            // Hit ends on the frame invincibleTimer reaches zero, and the colour returns to white.
            if (invincibleTimer == 0 && currentState == CurrentState.Hit)
            {
                currentState = CurrentState.Normal;
                flashColor = Color.White;
            }

            if (invincibleTimer != 0)
            {
                flashTimer -= gametime.ElapsedGameTime.Milliseconds;
                if (flashTimer <= 0)
                {
                    flashTimer = 0;
                }
                if (flashTimer == 0)
                {
                    if ((flashColor == Color.White) && flashTimer == 0)
                    {
                        flashTimer = 100;
                        flashColor = new Color(255, 255, 255, 50);
                    }
                    // This check cannot undo the switch made just above in the same call, because
                    // that branch has already set flashTimer back to 100. Each phase therefore
                    // lasts 100 ms, giving a 200 ms blink cycle.
                    if ((flashColor == new Color(255, 255, 255, 50)) && flashTimer == 0)
                    {
                        flashTimer = 100;
                        flashColor = Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the player's position and other things, like sound and animation.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="pIndex"></param>
        public void Update(
            GameTime gameTime, Sound sound, PlayerIndex pIndex, Level level, List<Achievement> achievements)
        {
            // Input is read before physics, so the movement and jump flags set in GetInput are the
            // ones ApplyPhysics uses in the same frame. They are cleared at the end so a frame
            // without input carries nothing over.
            UpdateFlash(gameTime);

            GetInput(sound, pIndex, achievements);

            foreach (Weapon w in weapons)
            {
                w.Update(gameTime);
            }

            ApplyPhysics(gameTime, level);

            if (IsAlive && IsOnGround)
            {
                // Below 0.02 of horizontal speed the player counts as standing still. In the air
                // neither branch runs, so the jump animation started by DoJump keeps playing.
                if (Math.Abs(Velocity.X) - 0.02f > 0)
                {
                    sprite.PlayAnimation(runAnimation);
                }
                else
                {
                    sprite.PlayAnimation(idleAnimation);
                }
            }

            // Clear input.
            movement = 0.0f;
            isJumping = false;
        }

        /// <summary>
        /// Gets player horizontal movement and jump commands from input.
        /// </summary>
        private void GetInput(Sound sound, PlayerIndex pIndex, List<Achievement> achievements)
        {
            GamePadState padState = GamePad.GetState(pIndex);
            KeyboardState kbState = Keyboard.GetState();

            // Get analog horizontal movement.
            movement = padState.ThumbSticks.Left.X * MoveStickScale;
            // Stick input inside ±0.5 is ignored, and anything outside is replaced by -1 or 1
            // below, so movement only ever ends up -1, 0 or 1. Left wins when both directions are
            // held.
            if (Math.Abs(movement) < 0.5f)
            {
                movement = 0.0f;
            }

            // Turn left
            if (padState.IsButtonDown(Buttons.DPadLeft) || padState.ThumbSticks.Left.X <= -0.5f ||
                kbState.IsKeyDown(Keys.Left) || kbState.IsKeyDown(Keys.A))
            {
                movement = -1.0f;
                weaponDirection = -1;
            }
            // Turn right.
            else if (padState.IsButtonDown(Buttons.DPadRight) || padState.ThumbSticks.Left.X >= 0.5f ||
                kbState.IsKeyDown(Keys.Right) || kbState.IsKeyDown(Keys.D))
            {
                movement = 1.0f;
                weaponDirection = 1;
            }

            // Both firing and switching are read only while the selected weapon's reloadTimer is
            // exactly zero. weapons must hold at least one entry and selectedWeapon must be a
            // valid index, since both are used here without a check.
            if (weapons[selectedWeapon].reloadTimer == 0)
            {
                // Fire
                if (padState.IsButtonDown(FireButton) || kbState.IsKeyDown(Keys.Enter))
                {
                    // ep only drops by the weapon's energy after this check, so firing never takes
                    // ep below zero.
                    if (ep >= weapons[selectedWeapon].energy)
                    {
                        // Give Spark its level bonus from achievements.
                        int bonusAttack = 0;
                        int shotCount = 1;
                        int bonusSpeed = 0;
                        int reloadBonus = 0;

                        foreach (Achievement a in achievements)
                        {
                            if (a.isUnlocked)
                            {
                                if (a.handle == "Spark Up I")
                                {
                                    bonusSpeed = 1;
                                }
                                if (a.handle == "Spark Up II")
                                {
                                    reloadBonus = 1;
                                }
                                if (a.handle == "Spark Up III")
                                {
                                    shotCount = 2;
                                }
                                if (a.handle == "Spark Up IV")
                                {
                                    bonusAttack = 1;
                                }
                                if (a.handle == "Spark Up V")
                                {
                                    bonusSpeed = 2;
                                }
                                if (a.handle == "Spark Up VI")
                                {
                                    reloadBonus = 2;
                                }
                                if (a.handle == "Spark Up Max")
                                {
                                    shotCount = 3;
                                }
                            }
                        }

                        // Apply Spark level bonus.
                        if (selectedWeapon == 0)
                        {
                            // shotCount sets the spread: one shot 48 pixels up, two at 64 and 32, or
                            // three at 64, 48 and 32, each measured to the bullet's centre.
                            if (shotCount == 1)
                            {
                                weapons[selectedWeapon].bullets.Add(new Bullet(
                                position + new Vector2(0, -48 - weapons[selectedWeapon].bulletTex.Height / 2),
                                new Vector2(weaponDirection * (weapons[selectedWeapon].speed + bonusSpeed), 0),
                                weapons[selectedWeapon].maxLife,
                                weapons[selectedWeapon].attack + bonusAttack,
                                weaponDirection));
                            }
                            if (shotCount == 2)
                            {
                                weapons[selectedWeapon].bullets.Add(new Bullet(
                                position + new Vector2(0, -64 - weapons[selectedWeapon].bulletTex.Height / 2),
                                new Vector2(weaponDirection * (weapons[selectedWeapon].speed + bonusSpeed), 0),
                                weapons[selectedWeapon].maxLife,
                                weapons[selectedWeapon].attack + bonusAttack,
                                weaponDirection));
                                weapons[selectedWeapon].bullets.Add(new Bullet(
                                position + new Vector2(0, -32 - weapons[selectedWeapon].bulletTex.Height / 2),
                                new Vector2(weaponDirection * (weapons[selectedWeapon].speed + bonusSpeed), 0),
                                weapons[selectedWeapon].maxLife,
                                weapons[selectedWeapon].attack + bonusAttack,
                                weaponDirection));
                            }
                            if (shotCount == 3)
                            {
                                weapons[selectedWeapon].bullets.Add(new Bullet(
                                position + new Vector2(0, -64 - weapons[selectedWeapon].bulletTex.Height / 2),
                                new Vector2(weaponDirection * (weapons[selectedWeapon].speed + bonusSpeed), 0),
                                weapons[selectedWeapon].maxLife,
                                weapons[selectedWeapon].attack + bonusAttack,
                                weaponDirection));
                                weapons[selectedWeapon].bullets.Add(new Bullet(
                                position + new Vector2(0, -48 - weapons[selectedWeapon].bulletTex.Height / 2),
                                new Vector2(weaponDirection * (weapons[selectedWeapon].speed + bonusSpeed), 0),
                                weapons[selectedWeapon].maxLife,
                                weapons[selectedWeapon].attack + bonusAttack,
                                weaponDirection));
                                weapons[selectedWeapon].bullets.Add(new Bullet(
                                position + new Vector2(0, -32 - weapons[selectedWeapon].bulletTex.Height / 2),
                                new Vector2(weaponDirection * (weapons[selectedWeapon].speed + bonusSpeed), 0),
                                weapons[selectedWeapon].maxLife,
                                weapons[selectedWeapon].attack + bonusAttack,
                                weaponDirection));
                            }
                            // Each reload step shortens the delay by 50, so a reloadRate of 300
                            // with reloadBonus at 2 becomes 200.
                            weapons[selectedWeapon].reloadTimer = weapons[selectedWeapon].reloadRate - 50 * reloadBonus;
                            sound.PlaySfx(weapons[selectedWeapon].fireSound);
                            ep -= weapons[selectedWeapon].energy;
                        }
                        else
                        {
                            weapons[selectedWeapon].bullets.Add(new Bullet(
                            position + new Vector2(0, -48 - weapons[selectedWeapon].bulletTex.Height / 2),
                            new Vector2(weaponDirection * weapons[selectedWeapon].speed, 0),
                            weapons[selectedWeapon].maxLife,
                            weapons[selectedWeapon].attack,
                            weaponDirection));
                            weapons[selectedWeapon].reloadTimer = weapons[selectedWeapon].reloadRate;
                            sound.PlaySfx(weapons[selectedWeapon].fireSound);
                            ep -= weapons[selectedWeapon].energy;
                        }
                    }
                }

                // Switch
                if (padState.IsButtonDown(SwitchButton) || kbState.IsKeyDown(Keys.RightControl))
                {
                    selectedWeapon++;
                    if (selectedWeapon >= weapons.Count) selectedWeapon = 0;
                    // Switching is only read while reloadTimer is zero, so setting it here blocks
                    // both a shot and another switch until this weapon's timer is back at zero.
                    // Without it, a held switch button would cycle through every weapon on
                    // successive frames.
                    weapons[selectedWeapon].reloadTimer = 1000;
                }
            }

            // Jump.
            isJumping = padState.IsButtonDown(JumpButton) || kbState.IsKeyDown(Keys.Space) ||
                                kbState.IsKeyDown(Keys.Up) || kbState.IsKeyDown(Keys.W);
        }

        /// <summary>
        /// Updates the player's velocity and position.
        /// </summary>
        /// <param name="gameTime"></param>
        public void ApplyPhysics(GameTime gameTime, Level level)
        {
            // At 1/60 s, full input adds about 14000 / 60 ≈ 233 to velocity.X before drag. Drag
            // alone would settle near 1322, so the clamp below is what holds top speed at
            // MaxMoveSpeed.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 previousPosition = Position;

            // Horizontal Movement.
            velocity.X += movement * MoveAcceleration * elapsed;

            // Vertical Movement.
            velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed,
                -MaxFallSpeed, MaxFallSpeed);
            // DoJump runs after the fall clamp, so during ascent the curve may exceed MaxFallSpeed
            // upward, as in the -864 of the first frame.
            velocity.Y = DoJump(velocity.Y, gameTime);

            // Apply pseudo-drag horizontally.
            if (IsOnGround)
                velocity.X *= GroundDragFactor;
            else
                velocity.X *= AirDragFactor;

            // Prevent the player from running faster horizontally than a set amount.
            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);

            // Apply velocity.
            Position += velocity * elapsed;
            // Positions are rounded to whole pixels so that the equality checks below can tell a
            // blocked move from a real one.
            Position = new Vector2((float)Math.Round(Position.X), (float)Math.Round(Position.Y));

            // If the player is now colliding with the level, separate them.
            HandleCollisions(level, gameTime);

            // If the collision stopped us from moving, reset the velocity to zero.
            if (Position.X == previousPosition.X)
                velocity.X = 0;

            // When collision puts the player back where it started, as when standing on a tile,
            // velocity.Y is zeroed so gravity does not build up while grounded.
            if (Position.Y == previousPosition.Y)
                velocity.Y = 0;
        }

        /// <summary>
        /// Calculates the Y velocity accounting for jumping and
        /// animates accordingly.
        /// </summary>
        /// <remarks>
        /// During the accent of a jump, the Y velocity is completely
        /// overridden by a power curve. During the descent, gravity takes
        /// over. The jump velocity is controlled by the jumpTime field
        /// which measures time into the accent of the current jump.
        /// </remarks>
        /// <param name="velocityY">
        /// The player's current velocity along the Y axis.
        /// </param>
        /// <returns>
        /// A new Y velocity if beginning or continuing a jump.
        /// Otherwise, the existing Y velocity.
        /// </returns>
        private float DoJump(float velocityY, GameTime gameTime)
        {
            // If the player wants to jump
            if (isJumping)
            {
                // Begin or continue a jump
                if ((!wasJumping && IsOnGround) || jumpTime > 0.0f)
                {
                    // A new jump starts only on the first frame the button is down while standing;
                    // wasJumping stops a held button from relaunching on landing. At 1/60 s the
                    // first frame gives 0.0167 / 0.95 ≈ 0.0176, raised to 0.14 ≈ 0.568, so
                    // velocity is -2000 × 0.432 ≈ -864; halfway through it is about -185.
                    jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    sprite.PlayAnimation(jumpAnimation);
                }

                // If we are in the ascent of the jump
                if (0.0f < jumpTime && jumpTime <= MaxJumpTime)
                {
                    // Fully override the vertical velocity with a power curve that gives players more control over the top of the jump
                    velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(jumpTime / MaxJumpTime, JumpControlPower));
                }
                else // Reached the apex of the jump
                {
                    // Past MaxJumpTime, or when the button is held while already airborne without
                    // a jump in progress, the curve no longer applies and gravity takes over.
                    jumpTime = 0.0f;
                }
            }
            else // Continues not jumping or cancels a jump in progress
            {
                jumpTime = 0.0f;
            }
            wasJumping = isJumping;

            return velocityY;
        }

        /// <summary>
        /// Detects and resolves all collisions between the player and his
        /// neighbouring tiles.
        /// </summary>
        private void HandleCollisions(Level level, GameTime gametime)
        {
            // Get the player's bounding rectangle and find neighboring tiles.
            Rectangle bounds = BoundingRectangle;
            // Tiles are 64 pixels square. Floor keeps negative coordinates in the tile to the
            // left, and Ceiling minus one stops an edge lying exactly on a boundary from reaching
            // the next tile. Left 100 and Right 164 give tiles 1 to 2, while Right 128 gives tile
            // 1 only.
            int leftTile = (int)Math.Floor((float)bounds.Left / Tile.Width);
            int rightTile = (int)Math.Ceiling((float)bounds.Right / Tile.Width) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / Tile.Height);
            int bottomTile = (int)Math.Ceiling((float)bounds.Bottom / Tile.Height) - 1;

            // Reset flag to search for ground collision.
            isOnGround = false;

            // For each potentially colliding tile...
            for (int y = topTile; y <= bottomTile; y++)
            {
                for (int x = leftTile; x <= rightTile; x++)
                {
                    // If this tile is collidable...
                    TileCollision collision = level.GetCollision(x, y);
                    switch (collision)
                    {
                        case TileCollision.Passable:
                        case TileCollision.FadedOut:
                        case TileCollision.Illusion:
                        case TileCollision.TempOut:
                        case TileCollision.Destructed:
                            continue;
                        // TillEnemiesGone tiles push the player back on both axes, like solid
                        // ground.
                        case TileCollision.TillEnemiesGone:
                            // If we are on a Till tile:
                            // Different case because it doesn't really fit the TileCollision types...
                            {
                                Rectangle tileBounds = level.GetBounds(x, y);
                                Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);
                                if (depth != Vector2.Zero)
                                {
                                    float absDepthX = Math.Abs(depth.X);
                                    float absDepthY = Math.Abs(depth.Y);

                                    // Resolve the collision along the shallow axis.
                                    if (absDepthY < absDepthX || collision == TileCollision.Platform)
                                    {
                                        // Landing counts only if last frame's bottom was at or
                                        // above the tile top, so touching a tile from the side or
                                        // below never sets isOnGround.
                                        if (previousBottom <= tileBounds.Top)
                                            isOnGround = true;

                                        // Ignore platforms, unless we are on the ground.
                                        if (collision == TileCollision.TillEnemiesGone || IsOnGround)
                                        {
                                            Position = new Vector2(Position.X, Position.Y + depth.Y);

                                            // Perform further collisions with the new bounds.
                                            bounds = BoundingRectangle;
                                        }
                                    }
                                    else
                                    {
                                        if (collision == TileCollision.TillEnemiesGone)
                                        {
                                            Position = new Vector2(Position.X + depth.X, Position.Y);

                                            // Perform further collisions with the new bounds.
                                            bounds = BoundingRectangle;
                                        }
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                // Determine collision depth (with direction) and magnitude.
                                Rectangle tileBounds = level.GetBounds(x, y);
                                Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);
                                if (depth != Vector2.Zero)
                                {
                                    float absDepthX = Math.Abs(depth.X);
                                    float absDepthY = Math.Abs(depth.Y);

                                    // Resolve the collision along the shallow axis.
                                    if (absDepthY < absDepthX || collision == TileCollision.Platform || collision == TileCollision.Hidden || collision == TileCollision.Temp)
                                    {
                                        // Temporary tile check
                                        level.tiles[x, y].timer -= gametime.ElapsedGameTime.Milliseconds;
                                        // A tile's timer only runs down while the player is being
                                        // resolved against it vertically. A Temp tile whose timer
                                        // reaches zero becomes TempOut, which the switch above
                                        // skips, and its timer is refilled to maxTimer. The local
                                        // collision value was read before this change, so the tile
                                        // still holds the player for the rest of this frame.
                                        if (level.tiles[x, y].timer <= 0)
                                        {
                                            level.tiles[x, y].timer = 0;
                                        }
                                        if (level.tiles[x, y].timer == 0 &&
                                            level.tiles[x, y].Collision == TileCollision.Temp)
                                        {
                                            level.tiles[x, y].Collision = TileCollision.TempOut;
                                            level.tiles[x, y].timer = level.tiles[x, y].maxTimer;
                                        }

                                        // Ignore platforms, unless we are on the ground.
                                        if (previousBottom <= tileBounds.Top)
                                            isOnGround = true;
                                        // Tiles other than FadedIn, Destruct and Impassable only
                                        // stop the player when landing from above, so they can be
                                        // jumped through from below.
                                        if (collision != TileCollision.FadedIn &&
                                            collision != TileCollision.Destruct &&
                                            collision != TileCollision.Impassable)
                                        {
                                            if (!IsOnGround)
                                            {
                                                continue;
                                            }
                                        }
                                        // Resolve the collision along the Y axis.
                                        Position = new Vector2(Position.X, Position.Y + depth.Y);

                                        // Perform further collisions with the new bounds.
                                        bounds = BoundingRectangle;
                                    }
                                    else // Resolve the collision along the X axis.
                                    {
                                        // Only these kinds push the player sideways; every other
                                        // kind can be walked through horizontally.
                                        if (collision == TileCollision.Impassable ||
                                            collision == TileCollision.Temp ||
                                            collision == TileCollision.Destruct ||
                                            collision == TileCollision.FadedIn)
                                        {
                                            Position = new Vector2(Position.X + depth.X, Position.Y);

                                            // Perform further collisions with the new bounds.
                                            bounds = BoundingRectangle;
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }
            }

            // Save the new bounds bottom.
            previousBottom = bounds.Bottom;
        }

        /// <summary>
        /// Called when the player has been killed.
        /// </summary>
        public void OnKilled()
        {
            isAlive = false;

            sprite.PlayAnimation(dieAnimation);
        }

        /// <summary>
        /// Called when this player reaches the level's exit.
        /// </summary>
        public void OnReachedExit()
        {
            sprite.PlayAnimation(celebrateAnimation);
        }

        /// <summary>
        /// Draws the animated player.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Camera camera, Cursor cursor, Color color)
        {
            // Flip the sprite to face the way we are moving.
            if (Velocity.X > 0)
                flip = SpriteEffects.FlipHorizontally;
            else if (Velocity.X < 0)
                flip = SpriteEffects.None;

            // Draw that sprite.
            sprite.Draw(gameTime, spriteBatch, Position, flip, camera, flashColor, color);
            // Weapons are drawn after the player so their bullets appear on top.
            foreach (Weapon w in weapons)
            {
                w.Draw(spriteBatch, camera);
            }

            // Draw HUD
            // Weapon Select
            int i = 0;
            foreach (Weapon w in weapons)
            {
                if (i == selectedWeapon)
                {
                    // Icons sit 48 pixels apart from x 128, so the third weapon is at 224. Only
                    // the selected one is opaque and has the button prompt drawn under it.
                    spriteBatch.Draw(w.iconTex, new Vector2(128 + (48 * i), 64), Color.White);
                    spriteBatch.Draw(cursor.xButton, new Rectangle(128 + (48 * i), 96, 32, 32), Color.White);
                }
                else
                {
                    spriteBatch.Draw(w.iconTex, new Vector2(128 + (48 * i), 64), new Color(255, 255, 255, 150));
                }
                i++;
            }
            // XBB Shoulders button for switching
            spriteBatch.Draw(cursor.rShoulder, new Rectangle(64, 64, 48, 32), Color.White);

            // HP & EP
            for (int x = 0; x < maxHp; x++)
            {
                // Each point is a 4 by 20 bar on a 6 pixel pitch, so five points span x 64 to 92.
                // The ep row sits directly beneath at y 148.
                if (x < hp)
                {
                    spriteBatch.Draw(hpBar,
                        new Rectangle(64 + (6 * x), 128, 4, 20), new Color(150, 200, 150));
                }
                else
                {
                    spriteBatch.Draw(hpBar,
                        new Rectangle(64 + (6 * x), 128, 4, 20), new Color(200, 150, 150));
                }
            }
            for (int y = 0; y < maxEp; y++)
            {
                if (y < ep)
                {
                    spriteBatch.Draw(hpBar,
                        new Rectangle(64 + (6 * y), 148, 4, 20), new Color(200, 200, 150));
                }
                else
                {
                    spriteBatch.Draw(hpBar,
                        new Rectangle(64 + (6 * y), 148, 4, 20), new Color(150, 150, 200));
                }
            }
        }
    }
}
