// The values Unity's scenes would hold that are not known here. The README lists them.
using Alrenix.CarMerger;
using UnityEngine;

namespace Play
{
    public static class Placeholders
    {
        /// <summary>Car levels (0..19): carsBought, carDiscountCounter, sprites, colors, speeds and shop rows.</summary>
        public const int CarLevels = 20;

        /// <summary>Parking spots: 6 rows of 3, the first 4 open (row 0 and the first spot of row 1).</summary>
        public const int Rows = 6;
        public const int SpotsPerRow = 3;
        public const int OpenSpots = 4;

        /// <summary>Race points round a closed loop (an ellipse above the spots); the finish line sits on one of them.</summary>
        public const int RacePoints = 16;
        public const int FinishPoint = 12;
        public static readonly Vector3 TrackCenter = new Vector3(0f, 3.4f, 0f);
        public const float TrackRadiusX = 2f;
        public const float TrackRadiusY = 1.2f;

        /// <summary>Track-limit arrows (the script clamps the limit to 10).</summary>
        public const int Arrows = 10;

        /// <summary>Second area: its scene name and save suffix.</summary>
        public const string SecondArea = "Area2";
        public const string SecondAreaSuffix = "_Area2";

        /// <summary>The layer that cars are on; the physics settings keep it from colliding with itself.</summary>
        public const int CarLayer = 8;

        /// <summary>Lap time of a level: 8 s at level 0 down to 3 s at level 19, in even steps.</summary>
        public static float LapTime(int _level)
        {
            return 8f - 5f * _level / (CarLevels - 1);
        }

        /// <summary>Shop start price of a level: 100 at level 0 (the car price label starts at 100), x 2.5 a level.</summary>
        public static Value ShopStartPrice(int _level)
        {
            return 100 * System.Math.Pow(2.5, _level);
        }

        /// <summary>Trail color of a level: a hue wheel.</summary>
        public static Color CarColor(int _level)
        {
            float h = (float)_level / CarLevels * 6f;
            int i = (int)h;
            float f = h - i;
            switch (i % 6)
            {
                case 0: return new Color(1f, f, 0f);
                case 1: return new Color(1f - f, 1f, 0f);
                case 2: return new Color(0f, 1f, f);
                case 3: return new Color(0f, 1f - f, 1f);
                case 4: return new Color(f, 0f, 1f);
                default: return new Color(1f, 0f, 1f - f);
            }
        }

        /// <summary>Prize wheel: 8 segments a ring.</summary>
        public static readonly double[] InnerRingRewards = { 100, 250, 500, 1000, 2500, 5000, 10000, 25000 };
        public static readonly float[] OuterRingRewards = { 1f, 1.5f, 2f, 1f, 3f, 1f, 2f, 5f };

        /// <summary>Pool preload counts for the lap reward text and the experience particles.</summary>
        public const int PreloadCount = 5;

        /// <summary>The language names on the menu's language button, in FoldoutMenu's id order.</summary>
        public static readonly string[] LanguageTexts =
        {
            "English", "简体中文", "繁體中文", "Français", "Deutsch", "Italiano", "日本語", "Português", "Русский", "Español"
        };

        /// <summary>A blank sprite named after what it shows (no art ships here).</summary>
        public static Sprite Sprite(string _name)
        {
            return UnityEngine.Sprite.Create(_name);
        }
    }
}
