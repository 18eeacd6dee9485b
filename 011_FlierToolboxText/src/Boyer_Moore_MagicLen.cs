/*
 * Finds every start index of a pattern in a character array, moving a window either forward or
 * backward. Each method builds a shift table from the pattern and compares the current window one
 * character at a time. After a mismatch or a match it moves the window by the larger of two
 * shifts: one from the text character under the pattern's far end, and one from the text character
 * just beyond the window. Overlapping matches are reported, so "aa" in "aaa" gives 0 and 1.
 */
using Flier.Toolbox.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flier.Toolbox.Text
{
    class Boyer_Moore_MagicLen
    {
        /// <summary>
        /// Returns start indices in ascending order. Empty text, an empty pattern or a pattern
        /// longer than the text give an empty array.
        /// </summary>
        internal static int[] boyerMooreMagicLen(char[] text, char[] pattern)
        {
            var tLen = text.Length;
            var pLen = pattern.Length;
            if (tLen == 0 || pLen == 0 || tLen < pLen)
            {
                return new int[0];
            }

            var pFinal = pLen - 1;

            // Maps each character of pattern[0..pFinal-1] to pFinal minus the index where it last
            // appears. For example, "abca" gives a→3, b→2, c→1. Characters that are absent shift
            // by pLen.
            var badChar = new Dictionary<char, int>(pFinal);
            for (var i = 0; i < pFinal; i++)
            {
                badChar[pattern[i]] = pFinal - i;
            }

            char lastPatternChar = pattern[pFinal];


            var position = 0;
            var lastIndex = tLen - pLen;
            var occurences = new List<int>();

            var isLastLoopBreaked = false;
            var isFindPattern = false;
            while (true)
            {
                isFindPattern = false;



                // Compares the window text[position..position+pFinal] from right to left.
                // isFindPattern stays false only if every character matched, so the outer loop
                // reads false as a full match.
                for (int i = pFinal; i >= 0; i--)
                {
                    if (text[position + i] != pattern[i])
                    {
                        int tLastIndex = position + pLen;
                        // A window that ends at the text end has no next character to read, and no
                        // later window exists, so the search stops.
                        if (tLastIndex == tLen)
                        {
                            isLastLoopBreaked = true;
                            break;
                        }
                        // This shift lines up the text character under the pattern's last slot
                        // with its nearest earlier copy in the pattern.
                        int shiftBC = badChar.getOrDefault(text[position + pFinal], pLen);

                        char lastTextChar = text[tLastIndex];
                        // If the character just after the window equals the pattern's last
                        // character, a one-step shift aligns them. Otherwise the shift is its
                        // table value plus one, or pLen+1 if it is absent. Example: for "abca" in
                        // "abcxabca" at position 0, 'x' gives shiftBC 4 and text[4]='a' gives 1,
                        // so the window jumps to 4 and matches there.
                        int shiftGSOrMagic = (lastTextChar == lastPatternChar) ? 1 : badChar.getOrDefault(lastTextChar, pLen) + 1;
                        

                        position += Math.Max(shiftBC, shiftGSOrMagic);

                        // Stops once no full window fits.
                        if (position > lastIndex)
                        {
                            isLastLoopBreaked = true;
                            break;
                        }

                        isFindPattern = true;
                        break;
                    }
                }
                if (isLastLoopBreaked)
                    break;
                if (!isFindPattern)
                {
                    occurences.Add(position);
                    // At the last window, text[position+pLen] would be out of range, so the loop
                    // ends before reading it.
                    if (position == lastIndex)
                        break;
                    int shiftBC = badChar.getOrDefault(text[position + pFinal], pLen);

                    char lastTextChar = text[position + pLen];
                    int shiftGSOrMagic = (lastTextChar == lastPatternChar) ? 1 : badChar.getOrDefault(lastTextChar, pLen) + 1;

                    position += Math.Max(shiftBC, shiftGSOrMagic);

                    if (position > lastIndex)
                        break;
                }
            }
            return occurences.ToArray();
        }
        /// <summary>
        /// Mirrors the forward search. position is the index of the window's last character,
        /// windows move toward the start, and start indices come out in descending order.
        /// </summary>
        internal static int[] boyerMooreMagicLenRev(char[] text, char[] pattern)
        {
            var tLen = text.Length;
            var pLen = pattern.Length;
            if (tLen == 0 || pLen == 0 || tLen < pLen)
            {
                return new int[0];
            }

            var pFinal = pLen - 1;

            var badChar = new Dictionary<char, int>(pFinal);
            // Runs from the end, so each character keeps its lowest index in pattern[1..pFinal],
            // measured from the pattern start. For example, "abca" gives a→3, c→2, b→1.
            for (var i = pFinal; i >= 1; i--)
            {
                badChar[pattern[i]] = i;
            }

            char lastPatternChar = pattern[0];


            var position = tLen - 1;
            var fistIndex = pFinal;
            var occurences = new List<int>();

            var isLastLoopBreaked = false;
            var isFindPattern = false;

            while (true)
            {
                isFindPattern = false;
                for (int i = 0; i < pLen; i++)
                {
                    // Compares from left to right, starting at the window start
                    // text[position-pFinal].
                    if (text[position - pFinal + i] != pattern[i])
                    {
                        int tLastIndex = position - pLen;
                        // No character comes before a window that starts at index 0, and no
                        // earlier window exists, so the search stops.
                        if (tLastIndex < 0)
                        {
                            isLastLoopBreaked = true;
                            break;
                        }
                        int shiftBC = badChar.getOrDefault(text[position - pFinal], pLen);

                        char lastTextChar = text[tLastIndex];
                        // Both shifts mirror the forward ones. The window-start character is
                        // aligned with its nearest copy in pattern[1..pFinal]. The character just
                        // before the window gives 1 if it equals pattern[0], or else its table
                        // value plus one. Example: for "abca" in "abcaxxxx", window text[4..7]
                        // fails on 'x' (shift 4) and text[3]='a' gives 1, so position drops from 7
                        // to 3 and text[0..3] matches.
                        int shiftGSOrMagic = (lastTextChar == lastPatternChar) ? 1 : badChar.getOrDefault(lastTextChar, pLen) + 1;


                        position -= Math.Max(shiftBC, shiftGSOrMagic);

                        // fistIndex equals pFinal, the smallest position whose window still starts
                        // at index 0 or later.
                        if (position < fistIndex)
                        {
                            isLastLoopBreaked = true;
                            break;
                        }

                        isFindPattern = true;
                        break;
                    }
                }
                if (isLastLoopBreaked)
                    break;
                if (!isFindPattern)
                {
                    // Records the window start, not its end.
                    occurences.Add(position - pFinal);
                    if (position == fistIndex)
                        break;
                    int shiftBC = badChar.getOrDefault(text[position - pFinal], pLen);

                    char lastTextChar = text[position - pLen];
                    int shiftGSOrMagic = (lastTextChar == lastPatternChar) ? 1 : badChar.getOrDefault(lastTextChar, pLen) + 1;

                    position -= Math.Max(shiftBC, shiftGSOrMagic);

                    if (position < fistIndex)
                        break;
                }
            }
            return occurences.ToArray();
        }
    }
}
