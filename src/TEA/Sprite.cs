/*
 * Holds the state of one character sprite as public fields only: 3D placement and rotation, walk
 * animation and model asset paths with their loaded assets, and stats split into base, bonus and
 * portion values. It also keeps animation and combat timers, collision data and movement settings.
 * With no behaviour of its own, every rule about these values lives in the code that reads and
 * writes them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TEA
{
    public class Sprite
    {
        public Vector3 pos, rot;
        public float aspect_ratio;
        public Vector3 battle_pos;

        //animation
        public string animation_path_walk;
        public string animation_handle;
        public string last_direction;
        public Texture2D animation_tex_walk;
        public Texture2D temp_tex_walk;

        public Model model;
        public string model_path;
        public Model battle_model;
        public string battle_model_path;

        public Texture2D sprite_sheet, battle_sheet, current_tex;
        public Rectangle source;

        public int party_slot;
        public string name;
        public int hp, max_hp, bonusHp;
        public float portionHp;
        public int mp, max_mp, bonusMp;
        public float portionMp;
        public int sp, max_sp;
        public int base_attack, bonusAttack;
        public float portionAttack;
        public int base_defense, bonusDefense;
        public float portionDefense;
        public int s_attack, bonusSattack;
        public float portionSattack;
        public int s_defense, bonusSdefense;
        public float portionSdefense;
        public int animation_row, animation_frame, timer, attack_timer, combo_timer, damage_header;
        public string bad_status;

        public Rectangle collision;
        public bool collide;
        public int collide_delay;
        public BoundingBox box_collision;
        public Matrix matrix;
        public bool is_hidden;
        /// <summary>
        /// Static, so one value is shared by every Sprite instance.
        /// </summary>
        public static float gameRot;

        public string movements;
        public int max_movement_cycle;
        public int movement_speed, bonusMove;
        public float portionMove;
        public float movement_speedF;
        public int movement_interval;
        public int movement_slot;
        /// <summary>
        /// Each instance gets its own four-element array, all zeros.
        /// </summary>
        public int[] frames = new int[4];

        /// <summary>
        /// Empty, so every other field starts at its default: zero, false or null.
        /// </summary>
        public Sprite()
        {

        }
    }
}
