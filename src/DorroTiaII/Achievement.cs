/*
 * Builds one achievement by scanning a tab-separated database file for the row whose first column
 * matches the given handle. Progress starts at zero and the achievement starts locked.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DorroTiaII
{
    public class Achievement
    {
        public string handle;
        public string description;
        public Texture2D tex;
        public string texPath;
        public Texture2D mysteryTex;
        public string mysteryTexPath;
        public int variable;
        public int variableGoal;
        public bool isUnlocked;
        public int score;

        public Achievement()
        {

        }

        public Achievement(string filename)
        {
            StreamReader reader = new StreamReader("Data/Database/Achievement.txt");
            string[] split = reader.ReadLine().Split('\t');
            // Only the first matching row is used. If no row matches, ReadLine eventually returns
            // null and Split throws.
            while (split[0] != filename)
            {
                split = reader.ReadLine().Split('\t');
            }

            handle = split[0];
            description = split[1];
            // Columns are, in order: handle, description, goal, score, texture path and mystery
            // texture path.
            variableGoal = int.Parse(split[2]);
            score = int.Parse(split[3]);
            texPath = split[4];
            mysteryTexPath = split[5];
            isUnlocked = false;
            variable = 0;
            reader.Close();
        }
    }
}
