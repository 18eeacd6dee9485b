/*
 * Extension methods used across the program: list lookups and flag OR-ing, reading SQLite's
 * AUTOINCREMENT counters, a token-keyed publish/subscribe wrapper over the MvvmLight messenger,
 * enum-to-enum conversions, localized and settings-formatted strings, and key-based
 * de-duplication. The messenger methods work as a set: EventRegister and EventInvoke must share a
 * Guid token, and the payload travels as the Content of a GenericMessage<object>. The date and
 * time formatters read their patterns from App.Settings.General on every call, so a settings
 * change shows on the next call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using GalaSoft.MvvmLight.Messaging;
using SQLite;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using WBP_Office_Vascular.Enum;


namespace BriveLix
{                       
    public static class Extension              
    {
        /// <summary>
        /// Wraps FindIndex so the caller gets a bool and the position in one call; index is -1 when
        /// nothing matches, and the first match wins when several do.
        /// </summary>
        public static bool Exists<T>(this List<T> list, Predicate<T> match, out int index)
        {
            index = list.FindIndex(match);
            return index != -1;
        }
           
        /// <summary>
        /// ORs the selected value of every element together, e.g. selected flags 1, 4 and 4 give 5;
        /// an empty list gives 0. The selector's compiled method must return int or an enum, and
        /// each value is unboxed as int.
        /// </summary>
        public static int Or<TSource, TKey>(this List<TSource> source, Func<TSource, TKey> selector)         
        {
            int result = 0;                       
            if (!selector.Method.ReturnType.Equals(typeof(int)) && !selector.Method.ReturnType.IsEnum) throw new ArgumentException("Target");
              
            foreach (var data in source.Select(selector))  result |= (int)(object)data;     
               
            return result;   
        }
          
         
        /// <summary>
        /// Reads sqlite_sequence, where SQLite keeps the last AUTOINCREMENT value per table, using
        /// the type's class name as the table name. A table with no row there, as before its first
        /// insert, gives 0; seq is held as a string and parsed.
        /// </summary>
        public static int GetAutoIncrementID(this SQLiteConnection connection, Type type)
        {
            if (connection == null) throw new AggregateException("connection");
            List<sqlite_sequence> list = connection.Query<sqlite_sequence>("select * from sqlite_sequence where name == ?", type.Name);
            if (list.Count == 0) return 0;
            else return int.Parse(list.First().seq);
        }
          
        /// <summary>
        /// Predicts the next insert's id: a stored seq of 41 returns 42, and a table never inserted
        /// into returns 1.
        /// </summary>
        public static int GetNextAutoIncrementID<T>(this SQLiteConnection connection, Type type)
        {
            return connection.GetAutoIncrementID(type) + 1;
        }
         
        /// <summary>
        /// Sends through Messenger.Default whichever messenger it is called on; only recipients
        /// registered for GenericMessage&lt;object&gt; with the same token receive it.
        /// </summary>
        public static void EventInvoke(this IMessenger messenger, Guid token, object message = null)
        {
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.GenericMessage<object>(message), token);
        }
         
        public static void UnEventRegister(this IMessenger messenger, object recipient, Guid token)
        {
            Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.GenericMessage<object>>(recipient, token);
        }

        /// <summary>
        /// Unwraps the message so the action sees only Content; with keepTargetAlive false
        /// MvvmLight holds the action by a weak reference.
        /// </summary>
        public static void EventRegister(this IMessenger messenger, object recipient, Guid token, Action<object> action, bool keepTargetAlive = false)
        {
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.GenericMessage<object>>(recipient, token, msg =>
            {
                action.Invoke(msg.Content);
            }, keepTargetAlive);
        }

        /// <summary>
        /// Maps arm and arm-plus-leg values to their history mode; any other value, legs alone
        /// included, throws.
        /// </summary>
        public static WBP_Office_Vascular.Enum.Enum_HistoryMode ToHistoryMode(this BodyPart part)
        {
            switch (part)
            {
            case BodyPart.LeftArm:           return Enum_HistoryMode.LeftArm;
            case BodyPart.RightArm:          return Enum_HistoryMode.RightArm;
            case BodyPart.BothArm:           return Enum_HistoryMode.RightArmAndLeftArm;
            case BodyPart.LeftArm_LeftLeg:   return Enum_HistoryMode.LeftArmAndLeftLeg;
            case BodyPart.LeftArm_RightLeg:  return Enum_HistoryMode.LeftArmAndRightLeg;
            case BodyPart.RightArm_LeftLeg:  return Enum_HistoryMode.RightArmAndLeftLeg;
            case BodyPart.RightArm_RightLeg: return Enum_HistoryMode.RightArmAndRightLeg;
            default: throw new ArgumentOutOfRangeException("part");
            }
        }

        /// <summary>
        /// Relies on the enum's numeric order: values below LeftLeg count as arms, and IsLeg is
        /// exactly the complement.
        /// </summary>
        public static bool IsArm(this BodyPart bodyPart)
        {
            return bodyPart < BodyPart.LeftLeg;
        }

        public static bool IsLeg(this BodyPart bodyPart)
        {
            return bodyPart >= BodyPart.LeftLeg;
        }

        /// <summary>
        /// Clears the LeftLeg and RightLeg bits so a combined value keeps only its arm part;
        /// ExceptArm clears the BothArm bits instead.
        /// </summary>
        public static BodyPart ExceptLeg(this BodyPart bodyPart)
        {
            return bodyPart & ~(BodyPart.LeftLeg | BodyPart.RightLeg);
        }

        public static BodyPart ExceptArm(this BodyPart bodyPart)
        {
            return bodyPart & ~BodyPart.BothArm;
        }

        /// <summary>
        /// Both overloads map the same three members of two device DataFormat enums onto one
        /// WaveResolution; unlisted values throw.
        /// </summary>
        public static WaveResolution ToWaveResolution(this ZENRANIX.Enum.DataFormat dataFormat)
        {
            switch(dataFormat)
            {
                case ZENRANIX.Enum.DataFormat.No_CBP_Raw_Data           : return WaveResolution.None;
                case ZENRANIX.Enum.DataFormat.Low_resolution_CBP_data   : return WaveResolution.CBP_Low_resolution;
                case ZENRANIX.Enum.DataFormat.Full_CBP_raw_data         : return WaveResolution.CBP_Full_resolution;
                default: throw new ArgumentOutOfRangeException("dataFormat");
            }
        }

        public static WaveResolution ToWaveResolution(this WBP_Office.Enum.DataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case WBP_Office.Enum.DataFormat.No_CBP_Raw_Data : return WaveResolution.None;
                case WBP_Office.Enum.DataFormat.Low_resolution_CBP_data: return WaveResolution.CBP_Low_resolution;
                case WBP_Office.Enum.DataFormat.Full_CBP_raw_data: return WaveResolution.CBP_Full_resolution;
                default: throw new ArgumentOutOfRangeException("dataFormat");
            }
        }

        /// <summary>
        /// The member name is the resource key; a combined flags value such as "A, B" becomes "A,B"
        /// once LocalizeHelper strips spaces.
        /// </summary>
        public static String ToLocString(this Enum @enum)
        {
            return BriveLix.LocalizeHelper.GetLocalizedValue<string>(@enum.ToString());
        }

        /// <summary>
        /// Converts to local time first; the invariant culture keeps the output independent of the
        /// UI culture.
        /// </summary>
        public static String GetFormatedDateString(this DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.ToLocalTime().ToString(App.Settings.General.DateFormat, CultureInfo.InvariantCulture);
        }

        public static String GetFormatedTimeString(this DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.ToLocalTime().ToString(App.Settings.General.TimeFormat, CultureInfo.InvariantCulture);
        }

        public static String GetFormatedDateTimeString(this DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.GetFormatedDateString() + " " + dateTimeOffset.GetFormatedTimeString();
        }

        /// <summary>
        /// Lazily yields the first element for each key in source order; HashSet.Add rejects
        /// repeats, so keys 1, 2, 1 yield the first two elements.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
    this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> knownKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (knownKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Each check is Enum.HasFlag, true when every bit of that option is set, so a combined
        /// option answers true for each part.
        /// </summary>
        public static bool HasCBP(this Option option)
        {
            return option.HasFlag(Option.CBP);
        }
        public static bool HasABI(this Option option)
        {
            return option.HasFlag(Option.ABI);
        }
        public static bool HasAFIB(this Option option)
        {
            return option.HasFlag(Option.AFIB);
        }
        public static bool HasPWV(this Option option)
        {
            return option.HasFlag(Option.PWV);
        }
    }
}
