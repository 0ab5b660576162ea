using System;
using System.Collections.Generic;
using System.Linq;
using quasanix.purifier_api;
using quasanix.purifier_api.errors; 
using quasanix.purifier_api.internalclasses;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Extensions for enumerations
    /// </summary>
    public static class EnumExtensions
    {
        #region Unit Conversions
        /// Convert TimeUnits_e mdroapi.mdroUnits_e
        public static mdroapi.mdroUnits_e ToMDRO(this TimeUnits_e unit)
        {
            // A plain cast keeps the numeric value, so this relies on both enums giving each unit
            // the same underlying number; a value with no counterpart passes through as an
            // undefined member.
            return (mdroapi.mdroUnits_e)unit;
        }

        /// Convert TimeUnits_e mdroapi.mdroUnits_e
        public static TimeUnits_e ToPurifierAPI(this mdroapi.mdroUnits_e unit)
        {
            // The reverse direction maps member by member, so any mdro unit not listed here
            // becomes unknown.
            switch (unit)
            {
                case mdroapi.mdroUnits_e.mdroUnitsMicroseconds:
                    return TimeUnits_e.microseconds;
                case mdroapi.mdroUnits_e.mdroUnitsMilliseconds:
                    return TimeUnits_e.milliseconds;
                case mdroapi.mdroUnits_e.mdroUnitsSeconds:
                    return TimeUnits_e.seconds;
                case mdroapi.mdroUnits_e.mdroUnitsMinutes:
                    return TimeUnits_e.minutes;
                case mdroapi.mdroUnits_e.mdroUnitsHours:
                    return TimeUnits_e.hours;
                case mdroapi.mdroUnits_e.mdroUnitsDays:
                    return TimeUnits_e.days;
                default:
                    return TimeUnits_e.unknown;
            }
        }

        /// Convert MassType_e to mdroapi.mdroMassType_e
        public static mdroapi.mdroMassType_e ToMDRO(this MassType_e unit)
        {
            // The mass type conversions are plain casts and depend on both enums sharing
            // numbering.
            return (mdroapi.mdroMassType_e)unit;
        }

        /// Convert mdroapi.mdroMassType_e to MassType_e
        public static MassType_e ToPurifierAPI(this mdroapi.mdroMassType_e unit)
        {
            return (MassType_e)unit;
        }

        /// Convert MSCVDissociationTypes_e to mdroapi.mdroMSCVDissociationTypes_e
        public static mdroapi.mdroMSCVDissociationTypes_e ToMDRO(this MSCVDissociationTypes_e type)
        {
            // The dissociation type conversions are plain casts and depend on both enums sharing
            // numbering.
            return (mdroapi.mdroMSCVDissociationTypes_e)type;
        }

        /// Convert mdroapi.mdroMSCVDissociationTypes_e to MSCVDissociationTypes_e 
        public static MSCVDissociationTypes_e ToPurifierAPI(this mdroapi.mdroMSCVDissociationTypes_e type)
        {
            return (MSCVDissociationTypes_e)type;
        }
        #endregion

        #region Enumeration Generator
        /// <summary>
        /// Get the maximum value of the enumeration
        /// </summary>
        public static int GetMaxValue(this Enum enumVal)
        {
            // Cast<int> unboxes each value as int, so an enum with a different underlying type
            // throws InvalidCastException here.
            return Enum.GetValues(enumVal.GetType()).Cast<int>().Max();
        }

        /// <summary>
        /// Return IEnumerator for Enum type.
        /// </summary>
        public static IEnumerable<T> GetEnumerator<T>(this Enum value)
        {
            // The enum instance only selects the type; its own value is ignored and every value
            // of T is yielded once (a member named twice is not repeated).
            if (value is T)
            {
                foreach(object val in Enum.GetValues(typeof(T)).Cast<object>().Distinct())
                {
                    yield return (T) val;
                }
            }
            else
            {
                // Being an iterator, this throws only when enumeration starts, not when
                // GetEnumerator is called.
                throw new InvalidCastException(string.Format("{0} is not of the specified type", value.GetType()));
            }
        }
        #endregion

        #region Enum extension to return recognisable strings
        /// <summary>
        /// Converts the PeptideThresholdType to a sensible display string
        /// </summary>
        /// <param name="value">The Peptide threshold</param>
        public static String ToQualityMethodString(this QuantitationData.PeptideThresholdType_e value)
        {
            switch (value)
            {
                case QuantitationData.PeptideThresholdType_e.homology: return "at least homology";
                case QuantitationData.PeptideThresholdType_e.identity: return "at least identity" ;
                case QuantitationData.PeptideThresholdType_e.maximum_expect: return "maximum expect";
                case QuantitationData.PeptideThresholdType_e.minimum_score: return "minimum score";
                
                // Any value not listed shows as homology, the same text as the homology case.
                default: return "at least homology";
            }
        }
        #endregion
        #region Enum to field
        /// <summary>
        /// Converts enum value to string
        /// </summary>
        /// <param name="value">Value to change</param>
        /// <returns>New string</returns>
        public static string GetFieldName(this Enum value)
        {
            // Returns null when the value is not a named member, for example a combined flags
            // value.
            return Enum.GetName(value.GetType(), value);
        }
        #endregion

    }
}
