/*
 * Maps the application's eColor values to MIL color values. Most entries use MIL's predefined
 * color constants; the rest are explicit red, green, blue triples.
 */
using VisionCommon;
using Matrox.MatroxImagingLibrary;

namespace MilCommon
    {
    public class ColorConverter
        {
        public static MIL_INT ConvertColor(eColor color)
            {
            switch( color )
                {
                case eColor.Red:
                    return MIL.M_COLOR_RED;
                case eColor.Lime:
                    return MIL.M_COLOR_GREEN;
                case eColor.Maroon:
                    // M_RGB888 packs red, green and blue components, each 0 to 255, into one MIL
                    // color value. For example, Maroon is half-intensity red (128, 0, 0).
                    return MIL.M_RGB888( 128, 0, 0 );
                case eColor.Blue:
                    return MIL.M_COLOR_BLUE;
                case eColor.LightGray:
                    return MIL.M_RGB888( 211, 211, 211 );
                case eColor.Gray:
                    return MIL.M_RGB888( 128, 128, 128 );
                case eColor.DarkGray:
                    return MIL.M_RGB888( 169, 169, 169 );
                case eColor.Magenta:
                    return MIL.M_RGB888( 255, 0, 255 );
                case eColor.Purple:
                    return MIL.M_RGB888( 128, 0, 128 );
                case eColor.Orange:
                    return MIL.M_RGB888( 255, 165, 0 );
                case eColor.Black:
                    return MIL.M_RGB888( 0, 0, 0 );
                case eColor.Yellow:
                    return MIL.M_COLOR_YELLOW;
                case eColor.Teal:
                    return MIL.M_COLOR_CYAN;
                // An eColor value without its own case falls back to full green (0, 255, 0)
                // instead of failing. An unmapped color is therefore drawn green without any
                // error.
                default:
                    return MIL.M_RGB888( 0, 255, 0 );
                }
            }
        }
    }
