/*
 * Picks a display colour for a string from fixed hex palettes, keyed by a hash that does not
 * change between runs. The one-argument Generate uses only the first palette. The overload also
 * checks each candidate against colours already in use and walks the palettes until it finds one
 * that is neither equal nor close. StableHash chooses the starting entry, and ColorsAreClose
 * decides what counts as a conflict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace PowerCalViewModels.Helpers
{
    public class ColorGenerator
    {
        /// <summary>
        /// Each inner array is one palette block, tried in list order. The first block has 60
        /// entries, so a hash selects one of indexes 0 to 59 there.
        /// </summary>
        static readonly List<string[]> IndexColors = new List<string[]>
        {
            new string[] {
                "#39c079", "#dd39dc", "#63e542", "#aa4bee", "#a0e83c", "#5461ef", "#d5e334", "#8b62e8",
                "#4eb934", "#e057e1", "#68e875", "#a54bce", "#b9e86b", "#bf39ae", "#329e37", "#e834a8",
                "#66eea3", "#ed347a", "#40e9c3", "#df2b2b", "#617ff7", "#e8cd32", "#4d68d7", "#e7a820",
                "#8265cd", "#86b533", "#d372e7", "#4c902d", "#ea66cc", "#83d070", "#cb3380", "#3ea056",
                "#e72754", "#2f803b", "#a65ab5", "#b2b53c", "#b289ec", "#dedf70", "#6e6ac3", "#e57e20",
                "#5591ec", "#ed5322", "#3570c5", "#e1b954", "#dd80d3", "#648e2f", "#d25da1", "#74851d",
                "#db597f", "#a69525", "#e44849", "#7e7a17", "#d7515b", "#dd9c42", "#be4b28", "#9b6f1a",
                "#e56f56", "#bb7f22", "#db7a40", "#aa5f1d"
            },
            new string[] {
                "#2d751f", "#f90097", "#dc9a00", "#4b9100", "#00795b", "#935f00", "#84ffa9", "#b99a00",
                "#ba4500", "#e6edb3", "#02feb9", "#c97dff", "#02e1e8", "#00e990", "#ffe07b", "#ffab5c", 
                "#01b34d", "#019c72", "#7a8f00", "#01b789", "#3c5cd0", "#99f20d", "#377800", "#95ffe1",
                "#7a5892", "#ffbb46", "#d700be", "#dbf85e", "#764ec4", "#9534cb", "#45ffd1", "#ff76ea", 
                "#f62b00", "#9b5c51", "#81d300", "#ed5bff", "#ffa2ad", "#92a600", "#ffba8c", "#ffe357",
                "#f49fff", "#a44c24", "#91dcc1", "#9e5dff", "#a87a56", "#ab4547", "#ff5961", "#4f9d87",
                "#ff55a9", "#ff6c58", "#ff8bcb", "#f5caff", "#60a700", "#ff6b9e", "#6f6725", "#fa0065",
                "#ff8e3c", "#d3e800", "#94b2ff", "#2ca6ff", "#c2ff2b", "#ff9496", "#cf0005", "#b0ff84",
                "#ff8d5d", "#e6f57c", "#ff6678", "#61e1ff", "#00cc7b", "#d820dd", "#cf8787", "#9b429a",
                "#cc0b1f", "#b7b2ff", "#e8f388", "#cd0056", "#d4f89e", "#00db5b", "#8e5376", "#1adc2e",
                "#4f7200", "#6dcaff", "#008d29", "#0283e5", "#80610b", "#c9a3ff", "#bec700","#48a900",
                "#b7fda6", "#7854aa", "#3d7145", "#168eff", "#447135", "#ffa3f6", "#ba3438","#009146",
                "#d77700", "#f3d400", "#bffd8a", "#bc1989", "#01bfe9", "#f2d19e", "#ff7049", "#4664a7",
                "#e600ad",
            }
        };
        /// <summary>
        /// Always returns the same colour for the same string, because StableHash depends only on
        /// the characters. For example, "A" hashes to 592, and 592 % 60 = 52.
        /// </summary>
        public static Color Generate(string str)
        {
            uint index = (uint)(StableHash(str) % IndexColors[0].Length); // use the section for far background colors
            return ((Color)ColorConverter.ConvertFromString(IndexColors[0][index]));
        }

        /// <summary>
        /// usedColors is enumerated again for every candidate, so it should be cheap to enumerate
        /// repeatedly.
        /// </summary>
        public static Color Generate(string str, IEnumerable<Color> usedColors)
        {
            // Stays White only if IndexColors were empty. Otherwise it is overwritten by the first
            // candidate.
            Color retVal = Colors.White;
            // go through the preset blocks of colors, extend to further blocks if there are too many conflicts
            for (int idx = 0; idx < IndexColors.Count; idx++)
            {
                // Each block is indexed by its own length, so the same string can land on a
                // different position in each block.
                uint index = (uint)(StableHash(str) % IndexColors[idx].Length);
                retVal = ((Color)ColorConverter.ConvertFromString(IndexColors[idx][index]));
                // After the hashed entry is rejected, candidates continue from index 0 of the
                // block in order. The hashed entry itself may be tested twice.
                for (int j = 0; j < IndexColors[idx].Length; j++) // try and find a color that works
                {
                    // A candidate is rejected if it equals a used colour, or if it is within the
                    // threshold on every channel.
                    if (!usedColors.Any(x => x == retVal || ColorsAreClose(retVal, x)))
                    {
                        return retVal;
                    }
                    // The colour assigned last in the final block is never tested when the loops
                    // run out; the return after the loops hands it back as is.
                    retVal = ((Color)ColorConverter.ConvertFromString(IndexColors[idx][j]));
                }
            }
            // if everything on the table exceeds this tightness of a thread, take this color even if it's close to something else
            return retVal; 
        }

        // string.GetHashCode() differs from run to run; a PID keeps its colour only with a hash of its own.
        private static uint StableHash(string str)
        {
            // In the default unchecked context, the uint arithmetic wraps modulo 2^32 for long
            // strings instead of throwing.
            uint hash = 17;
            foreach (char c in str)
            {
                // Each char adds its UTF-16 code. For "A": 17 * 31 + 65 = 592.
                hash = hash * 31 + c;
            }
            return hash;
        }

        /// <summary>
        /// All three channels must differ by less than threshold. With the default of 15, a red gap
        /// of 14 counts as close but 15 does not, and alpha is ignored.
        /// </summary>
        private static bool ColorsAreClose(Color color1, Color color2, int threshold = 15)
        {
            var deltaRed = Math.Abs(color1.R - color2.R);
            var deltaGreen = Math.Abs(color1.G - color2.G);
            var deltaBlue = Math.Abs(color1.B - color2.B);

            return deltaRed < threshold && deltaGreen < threshold && deltaBlue < threshold;
        }
    }
}
