// Stand-in for NeoSmart.Unicode (not served): Emoji.IsEmoji over the emoji code point ranges.

namespace NeoSmart.Unicode
{
    public static class Emoji
    {
        // Extended_Pictographic ranges of Unicode's emoji data, first and last code point of each.
        static readonly int[] Pictographic =
        {
            0x00A9, 0x00A9, 0x00AE, 0x00AE, 0x203C, 0x203C, 0x2049, 0x2049, 0x2122, 0x2122, 0x2139, 0x2139,
            0x2194, 0x2199, 0x21A9, 0x21AA, 0x231A, 0x231B, 0x2328, 0x2328, 0x2388, 0x2388, 0x23CF, 0x23CF,
            0x23E9, 0x23F3, 0x23F8, 0x23FA, 0x24C2, 0x24C2, 0x25AA, 0x25AB, 0x25B6, 0x25B6, 0x25C0, 0x25C0,
            0x25FB, 0x25FE, 0x2600, 0x2605, 0x2607, 0x2612, 0x2614, 0x2685, 0x2690, 0x2705, 0x2708, 0x2712,
            0x2714, 0x2714, 0x2716, 0x2716, 0x271D, 0x271D, 0x2721, 0x2721, 0x2728, 0x2728, 0x2733, 0x2734,
            0x2744, 0x2744, 0x2747, 0x2747, 0x274C, 0x274C, 0x274E, 0x274E, 0x2753, 0x2755, 0x2757, 0x2757,
            0x2763, 0x2767, 0x2795, 0x2797, 0x27A1, 0x27A1, 0x27B0, 0x27B0, 0x27BF, 0x27BF, 0x2934, 0x2935,
            0x2B05, 0x2B07, 0x2B1B, 0x2B1C, 0x2B50, 0x2B50, 0x2B55, 0x2B55, 0x3030, 0x3030, 0x303D, 0x303D,
            0x3297, 0x3297, 0x3299, 0x3299,
            0x1F000, 0x1F0FF, 0x1F10D, 0x1F10F, 0x1F12F, 0x1F12F, 0x1F16C, 0x1F171, 0x1F17E, 0x1F17F,
            0x1F18E, 0x1F18E, 0x1F191, 0x1F19A, 0x1F1AD, 0x1F1E5, 0x1F201, 0x1F20F, 0x1F21A, 0x1F21A,
            0x1F22F, 0x1F22F, 0x1F232, 0x1F23A, 0x1F23C, 0x1F23F, 0x1F249, 0x1F3FA, 0x1F400, 0x1F53D,
            0x1F546, 0x1F64F, 0x1F680, 0x1F6FF, 0x1F774, 0x1F77F, 0x1F7D5, 0x1F7FF, 0x1F80C, 0x1F80F,
            0x1F848, 0x1F84F, 0x1F85A, 0x1F85F, 0x1F888, 0x1F88F, 0x1F8AE, 0x1F8FF, 0x1F90C, 0x1F93A,
            0x1F93C, 0x1F945, 0x1F947, 0x1FAFF, 0x1FC00, 0x1FFFD,
        };

        /// <summary>
        /// True when the text is made of emoji only, at most maxSymbolCount of them. An emoji may
        /// carry variation selectors, skin tones and tags; emoji joined by ZWJ count as one, as do
        /// a flag's two regional indicators and a keycap.
        /// </summary>
        public static bool IsEmoji(string message, int maxSymbolCount)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            var count = 0;
            var canModify = false; // the emoji before may take a modifier, selector, tag or joiner
            var joined = false;    // a ZWJ waits for the emoji it joins on
            var keycapBase = false; // a digit, # or * waits for the keycap mark
            var flagHalf = false;  // a regional indicator waits for its pair

            foreach (var rune in message.EnumerateRunes())
            {
                var value = rune.Value;

                if (value == 0x200D)
                {
                    if (!canModify)
                        return false;
                    joined = true;
                    canModify = false;
                    continue;
                }

                if (value == 0xFE0F || value == 0xFE0E)
                {
                    if (!canModify && !keycapBase)
                        return false;
                    continue;
                }

                if ((IsSkinTone(value) || (value >= 0xE0020 && value <= 0xE007F)) && canModify)
                    continue;

                if (value == 0x20E3)
                {
                    if (!keycapBase)
                        return false;
                    keycapBase = false;
                    canModify = true;
                    continue;
                }

                if (keycapBase)
                    return false;

                var regional = value >= 0x1F1E6 && value <= 0x1F1FF;
                if (flagHalf)
                {
                    if (!regional)
                        return false;
                    flagHalf = false;
                    canModify = true;
                    continue;
                }

                if (value == '#' || value == '*' || (value >= '0' && value <= '9'))
                {
                    keycapBase = true;
                    canModify = false;
                }
                else if (regional)
                {
                    flagHalf = true;
                    canModify = false;
                }
                else if (IsPictographic(value) || IsSkinTone(value))
                {
                    canModify = true;
                }
                else
                {
                    return false;
                }

                if (joined)
                    joined = false;
                else if (++count > maxSymbolCount)
                    return false;
            }

            return count > 0 && !joined && !keycapBase && !flagHalf;
        }

        static bool IsSkinTone(int value) => value >= 0x1F3FB && value <= 0x1F3FF;

        static bool IsPictographic(int value)
        {
            for (var i = 0; i < Pictographic.Length; i += 2)
            {
                if (value < Pictographic[i])
                    return false;
                if (value <= Pictographic[i + 1])
                    return true;
            }
            return false;
        }
    }
}
