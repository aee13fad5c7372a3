/*
 * Keeps a fixed palette of ARGB values and converts between the stored colour value and the
 * on-screen colour, where the special auto value displays as the system window text colour. It
 * also finds a value's palette position and picks white or black text for a given background.
 */
namespace TreNotes
{
    using System;
    using System.Drawing;

    class StdColours {
        public static int[] StdColourValues = new int[] {
            unchecked((int)0xFF000000),
            unchecked((int)0xFF0000FF),
            unchecked((int)0xFF000080),
            unchecked((int)0xFF0080FF),
            unchecked((int)0xFF000040),
            unchecked((int)0xFFFF0000),
            unchecked((int)0xFF800000),
            unchecked((int)0xFFFF00FF),
            unchecked((int)0xFFFFAAFF),
            unchecked((int)0xFF8080C0),
            unchecked((int)0xFF400040),
            unchecked((int)0xFF80FFFF),
            unchecked((int)0xFFFF8000),
            unchecked((int)0xFF804000),
            unchecked((int)0xFF00FF00),
            unchecked((int)0xFF008000),
            unchecked((int)0xFF408080),
            unchecked((int)0xFF808000),
            unchecked((int)0xFFF0F000),
            unchecked((int)0xFFB9C6F0),
            unchecked((int)0xFF8080FF),
            unchecked((int)0xFFFF80C0),
            unchecked((int)0xFFFFCC66),
            unchecked((int)0xFF666699),
            unchecked((int)0xFFB4E2FF),
            unchecked((int)0xFF66CC33),
            unchecked((int)0xFFB2FFB2),
            unchecked((int)0xFFCCCCFF),
            unchecked((int)0xFF8E33B4),
            unchecked((int)0xFF8E6081),
            unchecked((int)0xFFB4349E),
            unchecked((int)0xFFD48200),
            unchecked((int)0xFF7ECA7E),
            unchecked((int)0xFF646464),
            unchecked((int)0xFFFA4676),
            unchecked((int)0xFF004000)
        };

        /// <summary>
        /// Built from ColourAuto, so templates start with the auto value; the const can be used
        /// before its declaration because consts need no initialisation order.
        /// </summary>
        public static readonly System.Drawing.Color DefaultColour = Color.FromArgb(ColourAuto);
        public const int ColourAny = unchecked((int)0xFF000001);
        public const int ColourAuto = unchecked((int)0xFF000000);

        public static Color AutoColour {
            get {
                return Color.FromKnownColor(KnownColor.WindowText);
            }
        }

        public static Color GetColourForDisplay(Color colour) {
            if (colour == Color.FromArgb(StdColours.ColourAuto)) {
                return StdColours.AutoColour;
            }
            return colour;

        }

        /// <summary>
        /// Reverses GetColourForDisplay; Color equality also compares known-colour state, so only a
        /// value taken from AutoColour matches, not an ARGB-equal colour made with FromArgb.
        /// </summary>
        public static Color GetColourFromDisplay(Color colour) {
            if (colour == StdColours.AutoColour) {
                colour = Color.FromArgb(StdColours.ColourAuto);
            }

            return colour;
        }

        /// <summary>
        /// A linear search returns the first matching position or -1; ColourAuto equals the first
        /// entry, so it maps to 0.
        /// </summary>
        public static int GetColourIndex(int value) {
            int count = 0;
            foreach (int colourvalue in StdColourValues) {
                if (colourvalue == value) {
                    return count;
                }
                count++;
            }

            return -1;
        }

        public static Color ContrastColour(Color SrcColour) {
            // The weights 0.299, 0.587 and 0.114 give perceived brightness, rounded to a whole
            // number; at or below 145 the text is white, e.g. R=G=B=0 gives 0 and white text, and
            // R=G=B=255 gives 255 and black text.
            double PerceivedBrightness = System.Convert.ToInt32((((SrcColour.R) * 0.299) + ((SrcColour.G) * 0.587) + ((SrcColour.B) * 0.114)));
            if ((255 - PerceivedBrightness) >= 110)
                return Color.White;
            else
                return Color.Black;
        }
    }
}
