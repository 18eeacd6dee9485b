/*
 * Extension helpers over Part 1 of a certificate, held as an ordered list of Field, and over Part
 * 2, held as a single Field. A line counts as used when it holds at least one condition entry,
 * even an empty one. Most queries first filter to the used lines before picking the first, last or
 * matching one. Conditions and fields are compared by reference throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OCT.Base;
namespace DorisRuleEngine.DeathCertificate.Doris
{
    public static class DeathCertificateDorisExtension
    {
        /// <summary>
        /// Replaces the list with a filtered copy that drops every occurrence of that exact
        /// instance; fields that shared the old list keep it unchanged.
        /// </summary>
        public static void CleanCondition(this Field field, Condition cond)
        {
            field.Conditions = field.Conditions.Where(c => c != cond).ToList();
        }

        public static void CleanCondition(this List<Field> seqeunce, Condition cond)
        {
            foreach (Field f in seqeunce)
            {
                f.CleanCondition(cond);
            }
        }

        public static List<Field> GetSequencePlausible(this List<Field> seqeunce)
        {
            return seqeunce.Where(x => x.Conditions.Count > 0).ToList();
        }




        /// <summary>
        /// Compares against the first used line. For lines holding 0, 2 and 1 conditions, the
        /// second line is first and the first line is not.
        /// </summary>
        public static bool InPart1IsFirstField(this List<Field> sequence, Field field)
        {
            return sequence.InPart1GetFirstField() == field;
        }
        public static Field InPart1GetFirstField(this List<Field> sequence)
        {

            var usedSequence = sequence.Where(x => x.Conditions.Count > 0).ToList();

            if (usedSequence.Count > 0)
            {
                return usedSequence[0];
            }
            return null;
        }






        /// <summary>
        /// True when the condition is the first entry of any used line, not only of the first line.
        /// </summary>
        public static bool InFirstConditionInTheField(this List<Field> sequence, Condition field)
        {
            var usedSequence = sequence.Where(x => x.Conditions.Count > 0).ToList();
            foreach (Field f in usedSequence)
            {
                List<Condition> conditions = f.Conditions;
                if (conditions.Count > 0 && conditions[0] == field) return true;
            }
            return false;
        }

        /// <summary>
        /// True when the condition is the last entry of any used line, for example C in a line
        /// holding A, B, C.
        /// </summary>
        public static bool InLastConditionInTheField(this List<Field> sequence, Condition field)
        {
            var usedSequence = sequence.Where(x => x.Conditions.Count > 0).ToList();
            foreach (Field f in usedSequence)
            {
                List<Condition> conditions = f.Conditions;
                if (conditions.Count > 0 && conditions[conditions.Count - 1] == field) return true;
            }
            return false;
        }


        /// <summary>
        /// Counts entries, empty ones included, across all Part 1 lines plus Part 2, which must not
        /// be null. Lines holding 2, 0 and 1 conditions with a Part 2 of 1 give 4.
        /// </summary>
        public static int CountConditionsOnCertificate(this List<Field> sequence, Field Part2)
        {
            int count = 0;
            foreach (Field f in sequence)
            {
                count = count + f.Conditions.Count;
            }
            count = count + Part2.Conditions.Count;
            return count;
        }

        public static bool HasASingleUsedLineInPart1(this List<Field> sequence)
        {
            var usedSequence = sequence.Where(x => x.Conditions.Count > 0).ToList();
            return usedSequence.Count == 1;
        }

        public static bool HasNoUsedLineInPart1(this List<Field> sequence)
        {
            var usedSequence = sequence.Where(x => x.Conditions.Count > 0).ToList();
            return usedSequence.Count == 0;
        }

        public static bool InPart1IsLastField(this List<Field> sequence, Field field)
        {
            return sequence.InPart1GetLastField() == field;
        }
        /// <summary>
        /// When no line is used, the fallback call also finds none and returns null.
        /// </summary>
        public static Field InPart1GetLastField(this List<Field> sequence)
        {
            var usedSequence = sequence.Where(x => x.Conditions.Count > 0).ToList();
            if (usedSequence.Count > 0)
            {
                return usedSequence[usedSequence.Count - 1];
            }

            return usedSequence.InPart1GetFirstField();
        }

        public static Field InPart1GetRealLastField(this List<Field> sequence)
        {
            var usedSequence = sequence.Where(x => x.Conditions.Any()).ToList();
            
            if (usedSequence.Count > 0)
            {
                return usedSequence[usedSequence.Count - 1];
            }

            return usedSequence.InPart1GetFirstField();      
        }

        public static bool IsFieldInPart1(this List<Field> sequence, Field field)
        {
            if (sequence.IndexOf(field) != -1) return true;
            return false;
        }
        /// <summary>
        /// Returns the first used line whose conditions include that concept instance, or null if
        /// there is none.
        /// </summary>
        public static Field InPart1GetUCField(this List<Field> sequence, IConcept UCConcept)
        {
            foreach (Field field in sequence.Where(x => x.Conditions.Count > 0).ToList())
            {
                if (field.IsUCOD(UCConcept)) return field;
            }
            return null;
        }

        public static void SetUCOD(this UCComputed UCComputed, Condition condition)
        {
            UCComputed.UC = condition;
        }

    }
}
