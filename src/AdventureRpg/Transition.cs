/*
 * Fades a full-screen tinted pane in or out by changing its alpha by a fixed step on each Update
 * call, and sets isDone once the alpha reaches its limit. Draw uses the colour that Update last
 * built, so Update has to run first each frame; screen, when set, is drawn underneath the pane.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;

namespace AdventureRpg
{
    public class Transition
	{
		public enum TranType
		{
			FadeIn,
			FadeOut,
			WipeRight,
			WipeLeft,
			Dissolve
		}

		public Texture2D screen;


		public Texture2D screenTex;
		public string screenTexPath;


        public Color color;
        public Color currentColor;


		public int screenAlpha;


		public string sound;


		public int maxTran = 255;
		public int tranSpeed;


		public bool isDone;


		public TranType tranType;

		/// <summary>
		/// tran 0 starts clear and fades to opaque, and tran 1 starts opaque and clears. speed is
		/// alpha units per Update, so 15 goes from 0 to 255 in 17 calls.
		/// </summary>
		public Transition(int tran, Color col, int speed)
		{
			tranSpeed = speed;

			if(tran == 0)
			{
				tranType = TranType.FadeOut;

				screenAlpha = 0;
                color = col;
				screenTexPath = "System/Screens/Pane";
			}
			if(tran == 1)
			{
				tranType = TranType.FadeIn;

				screenAlpha = 255;
                color = col;
				screenTexPath = "System/Screens/Pane";
			}
		}

		public void Update()
		{
			if(tranType == TranType.FadeOut)
			{
                // The colour is built from the alpha before this call's step, so the drawn alpha
                // trails screenAlpha by one step.
                currentColor = new Color(color.R, color.G, color.B, (byte)screenAlpha);

				screenAlpha += tranSpeed;
				if(screenAlpha >= maxTran)
				{
					screenAlpha = maxTran;
					isDone = true;
				}
			}
			if(tranType == TranType.FadeIn)
			{
                currentColor = new Color(color.R, color.G, color.B, (byte)screenAlpha);

				screenAlpha -= tranSpeed;
				if(screenAlpha <= 0)
				{
					screenAlpha = 0;
					isDone = true;
				}
			}
		}

		public void Draw(SpriteBatch batch)
		{
            if(screen != null)
            {
                batch.Draw(screen, new Rectangle(0, 0, 800, 600), Color.White);
            }

            batch.Draw(screenTex, new Rectangle(0, 0, 800, 600), currentColor);
		}
	}
}
