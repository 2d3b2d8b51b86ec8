using System;
using System.Globalization;

namespace Pelderia.Shared.Panel
{
    /// <summary>How the panel reads and writes numbers, so fields and sliders agree about commas
    /// and precision.</summary>
    public static class PanelNumbers
    {
        /// <summary>Reads a field. Empty text, NaN and infinity are refused.</summary>
        public static bool TryParseFloat(string text, out float value)
        {
            value = 0f;
            if (string.IsNullOrEmpty(text)) return false;

            string trimmed = text.Trim();
            // Without a point in the text, a comma is taken as the point.
            if (trimmed.IndexOf('.') < 0)
                trimmed = trimmed.Replace(',', '.');

            if (!float.TryParse(trimmed,
                NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;

            // The invariant culture parses "NaN" and "Infinity"; they are refused here.
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        public static bool TryParseInt(string text, out int value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text)) return false;
            return int.TryParse(text.Trim(),
                NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>How a value is shown and stored. Invariant, always: a German game must not write
        /// "3,5" into a file the config parser reads as an invariant decimal.</summary>
        public static string Format(float value)
        {
            // At most three decimals, no trailing zeros: 3.14159 gives "3.142" and 2 gives "2".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>How many decimals make a slider step that is usable across its range.</summary>
        public static int SliderDecimals(float min, float max)
        {
            float range = Math.Abs(max - min);
            // For example, range 0..1 gives 2 decimals (steps of 0.01), 0..50 gives 1, and 0..500
            // gives whole numbers.
            if (range <= 10f) return 2;
            if (range <= 100f) return 1;
            return 0;
        }

        /// <summary>Rounds a slider position to the slider's decimals and keeps it inside the
        /// range.</summary>
        public static float FromSlider(float value, float min, float max)
        {
            // min and max may come in either order; lo and hi make the clamp work both ways.
            float lo = Math.Min(min, max);
            float hi = Math.Max(min, max);
            // Rounding comes before the clamp, so the result never leaves the range: with 0..1,
            // 0.996 rounds to 1.00 and stays 1.
            float snapped = (float)Math.Round(
                value, SliderDecimals(min, max), MidpointRounding.AwayFromZero);
            if (snapped < lo) return lo;
            if (snapped > hi) return hi;
            return snapped;
        }
    }
}
