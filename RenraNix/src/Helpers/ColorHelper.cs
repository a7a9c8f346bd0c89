/*
 * Converts colors between hex strings, decimal channel strings, HSV values and the WPF and
 * System.Drawing color types. It also checks and normalizes typed hex and channel text. The
 * parsing helpers catch every failure and return a caller-supplied default color instead of
 * throwing. ColorToHSV, ColorFromHSV, GetBrightness and the gradient builder share one brightness
 * measure, the largest channel divided by 255, so a color split into HSV can be rebuilt.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using SystemColor = System.Drawing.Color;
using WindowsColor = System.Windows.Media.Color;
using WindowsColorConvert = System.Windows.Media.ColorConverter;
using WindowsMediaColors = System.Windows.Media.Colors;

namespace RenraNix.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// Alpha is dropped and each channel becomes two uppercase hex digits, so (255, 0, 16)
        /// gives "#FF0010".
        /// </summary>
        public static string ColorToHex(WindowsColor color)
        {
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        /// <summary>
        /// Invalid input yields black. Otherwise a missing '#' is added, and a short value is
        /// padded with zeros right after the '#' up to seven characters: "FFF" becomes "#FFF", then
        /// three zeros are inserted to give "#000FFF". Values of seven or more characters come back
        /// unchanged.
        /// </summary>
        public static string FormatHex(string hex)
        {
            if (!IsValidHex(hex))
            {
                return "#000000";
            }

            if (!hex.StartsWith('#'))
            {
                hex = '#' + hex;
            }

            if (hex.Length == 7)
            {
                return hex;
            }

            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < 7 - hex.Length; i++)
            {
                stringBuilder.Append('0');
            }

            return hex.Insert(1, stringBuilder.ToString());
        }

        public static string FormatRGB(string rgb)
        {
            if (!IsValidRGB(rgb))
            {
                return "0";
            }

            // The value was already checked to be 0–255, so this only trims zeros. An all-zero
            // string such as "000" becomes "0".
            return Regex.Replace(rgb, "^0+(?=\\d)", string.Empty);
        }

        /// <summary>
        /// ColorConverter also accepts named colors and the #ARGB forms; any exception from
        /// unreadable text returns defaultColor.
        /// </summary>
        public static WindowsColor HexToColor(string hex, WindowsColor defaultColor = default)
        {
            try
            {
                return (WindowsColor)WindowsColorConvert.ConvertFromString(hex);
            }
            catch
            {
                return defaultColor;
            }
        }

        /// <summary>
        /// byte.Parse throws for non-numeric or out-of-range text such as "256", and each such case
        /// returns defaultColor.
        /// </summary>
        public static WindowsColor ColorFromRGB(string r, string g, string b, WindowsColor defaultColor = default)
        {
            try
            {
                return WindowsColor.FromRgb(byte.Parse(r), byte.Parse(g), byte.Parse(b));
            }
            catch
            {
                return defaultColor;
            }
        }

        /// <summary>
        /// Accepts any text that int.TryParse reads as 0 to 255, so "007" passes; FormatRGB relies
        /// on this check before trimming zeros.
        /// </summary>
        public static bool IsValidRGB(string rgb)
        {
            if (!int.TryParse(rgb, out int value) || value < 0 || value > 255)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects null, empty or whitespace text, then passes it only if every character is '#', a
        /// digit or a letter; length and the position of '#' are not checked.
        /// </summary>
        public static bool IsValidHex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
            {
                return false;
            }

            for (int index = 0; index < hex.Length; index++)
            {
                if (hex[index] != '#' && !char.IsDigit(hex[index]) && !char.IsLetter(hex[index]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Convert RGB to HSV.
        /// </summary>
        public static void ColorToHSV(WindowsColor color, out double hue, out double saturation, out double value)
        {
            // Hue comes from System.Drawing's GetHue in degrees. For (200, 100, 50) this gives hue
            // 20, saturation 1 - 50/200 = 0.75 and value 200/255 ≈ 0.78.
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            SystemColor colorSystemDrawing = ToSystemDrawingColor(color);

            hue = colorSystemDrawing.GetHue();
            // Black has max 0, so saturation is set to 0 instead of dividing by zero.
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }

        public static double GetBrightness(this WindowsColor color)
        {
            return Math.Max(color.R, Math.Max(color.G, color.B)) / 255d;
        }

        /// <summary>
        /// Convert HSV to RGB
        /// h is from 0-360
        /// s,v values are 0-1
        /// r,g,b values are 0-255
        /// </summary>
        public static WindowsColor ColorFromHSV(double hue, double saturation, double value)
        {
            // hi is the 60-degree sector of the hue wheel and f is the position inside it; the
            // modulo maps a hue of exactly 360 back to sector 0.
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            // Example: hue 90, saturation 1, value 1 gives sector 1, f 0.5, v 255, p 0 and q 128
            // (Convert.ToInt32 rounds 127.5 to even), so the result is (128, 255, 0).
            value *= 255;
            byte v = (byte)Convert.ToInt32(value);
            byte p = (byte)Convert.ToInt32(value * (1 - saturation));
            byte q = (byte)Convert.ToInt32(value * (1 - f * saturation));
            byte t = (byte)Convert.ToInt32(value * (1 - (1 - f) * saturation));

            // 0 <= H < 360, 0 <= S <= 1 and 0 <= V <= 1
            if (hi == 0)
            {
                return WindowsColor.FromRgb(v, t, p);
            }
            else if (hi == 1)
            {
                return WindowsColor.FromRgb(q, v, p);
            }
            else if (hi == 2)
            {
                return WindowsColor.FromRgb(p, v, t);
            }
            else if (hi == 3)
            {
                return WindowsColor.FromRgb(p, q, v);
            }
            else if (hi == 4)
            {
                return WindowsColor.FromRgb(t, p, v);
            }
            else
            {
                return WindowsColor.FromRgb(v, p, q);
            }

        }

        // gradinet for getting the black color
        public static LinearGradientBrush GetBrightnessGradinetForColor(this WindowsColor color, double? currentBrightness = null)
        {
            var brightnessEffectGradient = new LinearGradientBrush()
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5)
            };
            // The end color is the input scaled back to full brightness by dividing each channel
            // by the brightness. For (100, 50, 0), brightness is 100/255 and the end color is
            // about (255, 127, 0). currentBrightness replaces the computed divisor.
            var reverseBrightness = currentBrightness ?? GetBrightness(color);

            var r = (byte)(color.R / reverseBrightness);
            var g = (byte)(color.G / reverseBrightness);
            var b = (byte)(color.B / reverseBrightness);
            brightnessEffectGradient.GradientStops.Add(new GradientStop(WindowsMediaColors.Black, 0));
            brightnessEffectGradient.GradientStops.Add(new GradientStop(WindowsColor.FromRgb(r, g, b), 1));

            return brightnessEffectGradient;
        }

        /// <summary>
        /// Scales each channel and truncates, so (255, 128, 0) at 0.5 becomes (127, 64, 0).
        /// </summary>
        public static WindowsColor ApplyBrigthness(this WindowsColor originalColor, double brightness)
        {
            if (brightness < 0 || brightness > 1)
            {
                throw new ArgumentOutOfRangeException("Brightness must be between 0 and 1");
            }

            var newRed = (byte)(originalColor.R * brightness);
            var newGreen = (byte)(originalColor.G * brightness);
            var newBlue = (byte)(originalColor.B * brightness);

            return WindowsColor.FromRgb(newRed, newGreen, newBlue);
        }
        /// <summary>
        /// Only RGB is copied, and FromArgb(r, g, b) makes the result fully opaque.
        /// </summary>
        public static SystemColor ToSystemDrawingColor(WindowsColor color)
        {
            return SystemColor.FromArgb(color.R, color.G, color.B);
        }

        /// <summary>
        /// The source alpha is dropped and FromRgb yields an opaque color.
        /// </summary>
        public static WindowsColor ToWindowsMediaColor(SystemColor color)
        {
            return WindowsColor.FromRgb(color.R, color.G, color.B);
        }
    }
}
