/*
 * Registers extra user-scoped settings at run time on the generated Settings.Default object: four
 * spot-marker settings whose defaults come from SpotMarker.getMarker(string), plus TIC cursor
 * style, TIC and scan drawing methods, and the TIC unit. All are stored through the
 * LocalFileSettingsProvider. Reload then pulls saved user values in over the defaults. getTICUnit
 * reads the TICUnit setting back and maps it to a ScanViewLib unit, so initProperties must run
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Reflection;
using System.Xml.Serialization;
using ScanViewLib;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier.gui
{
    using props = global::quasanix.purifier.gui.Properties;

    /// <summary>
    /// Purifier properties
    /// </summary>
    class PurifierProperties
    {
        /// <summary>
        /// Initialise and set default user properties
        /// </summary>
        public static void initProperties()
        {
            // These names are both the setting keys and the lookup strings for
            // SpotMarker.getMarker(string), so a new name here also needs a matching case there,
            // or it gets the survey marker as its default.
            List<string> custom_properties_ = new List<string>() { 
                "stSurvey",
                "stMSMS",
                "stZoom",
                "stCalibrate"
            };

            foreach (string propertyName in custom_properties_)
            {
                // Each marker setting is typed as SpotMarker so the provider stores and restores
                // the struct, writable, and user-scoped so saved values are kept per user.
                SettingsProperty property = new SettingsProperty(propertyName);
                property.DefaultValue = SpotMarker.getMarker(propertyName);
                property.IsReadOnly = false;
                property.PropertyType = typeof(SpotMarker);
                property.Provider = props.Settings.Default.Providers["LocalFileSettingsProvider"];
                property.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
                props.Settings.Default.Properties.Add(property);
            }

            // The four settings below repeat the marker pattern with enum types from ScanViewLib
            // and mdroapi; the enum type set here is what getTICUnit casts back to for TICUnit.
            SettingsProperty csTICcursorStyleProp = new SettingsProperty("csTICCursorStyle");
            csTICcursorStyleProp.DefaultValue = CursorStyles.csDisjoint;
            csTICcursorStyleProp.IsReadOnly = false;
            csTICcursorStyleProp.PropertyType = typeof(CursorStyles);
            csTICcursorStyleProp.Provider = props.Settings.Default.Providers["LocalFileSettingsProvider"];
            csTICcursorStyleProp.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            props.Settings.Default.Properties.Add(csTICcursorStyleProp);

            SettingsProperty dmTICDrawingMethodProp = new SettingsProperty("dmTICDrawingMethod");
            dmTICDrawingMethodProp.DefaultValue = DrawMethods.dmParallel;
            dmTICDrawingMethodProp.IsReadOnly = false;
            dmTICDrawingMethodProp.PropertyType = typeof(DrawMethods);
            dmTICDrawingMethodProp.Provider = props.Settings.Default.Providers["LocalFileSettingsProvider"];
            dmTICDrawingMethodProp.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            props.Settings.Default.Properties.Add(dmTICDrawingMethodProp);

            SettingsProperty ticUnitProp = new SettingsProperty("TICUnit");
            // Seconds is the default unit, which getTICUnit turns into utSeconds.
            ticUnitProp.DefaultValue = mdroapi.mdroUnits_e.mdroUnitsSeconds;
            ticUnitProp.IsReadOnly = false;
            ticUnitProp.PropertyType = typeof(mdroapi.mdroUnits_e);
            ticUnitProp.Provider = props.Settings.Default.Providers["LocalFileSettingsProvider"];
            ticUnitProp.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            props.Settings.Default.Properties.Add(ticUnitProp);

            SettingsProperty dmScanDrawingMethodProp = new SettingsProperty("dmScanDrawingMethod");
            dmScanDrawingMethodProp.DefaultValue = DrawMethods.dmParallel;
            dmScanDrawingMethodProp.IsReadOnly = false;
            dmScanDrawingMethodProp.PropertyType = typeof(DrawMethods);
            dmScanDrawingMethodProp.Provider = props.Settings.Default.Providers["LocalFileSettingsProvider"];
            dmScanDrawingMethodProp.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            props.Settings.Default.Properties.Add(dmScanDrawingMethodProp);

            // Reload comes after every Add so that values loaded before these properties existed
            // are discarded, and the next read fetches all properties, the new ones included, from
            // the provider.
            props.Settings.Default.Reload();
        }

        /// <summary>
        /// Available TIC units.
        /// </summary>
        public static UnitTypes getTICUnit()
        {
            // The cast holds only because TICUnit was registered with type mdroUnits_e; indexing
            // before initProperties has added it throws SettingsPropertyNotFoundException. Any
            // enum member without a case maps to utNone.
            switch((mdroapi.mdroUnits_e)props.Settings.Default["TICUnit"])
            {
                case mdroapi.mdroUnits_e.mdroUnitsMinutes:
                    return UnitTypes.utMinutes;              
                case mdroapi.mdroUnits_e.mdroUnitsMZRatio:
                    return UnitTypes.utMZ;
                case mdroapi.mdroUnits_e.mdroUnitsScanNumber:
                    return UnitTypes.utScanNumber;
                case mdroapi.mdroUnits_e.mdroUnitsSeconds:
                    return UnitTypes.utSeconds;
                default:
                    return UnitTypes.utNone;
            }
        }

        /// <summary>
        /// Get the application version
        /// </summary>
        /// <returns></returns>
        public static Version GetApplicationVersion()
        {
            // This is the version of the assembly holding this code, read from its assembly
            // metadata.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }

    /// <summary>
    /// Custom property class.
    /// </summary>
    [Serializable]
    public struct SpotMarker
    {
        /// <summary>
        /// Marker style.
        /// </summary>
        public ScanViewLib.MarkerStyles style_ { get; private set; }

        /// <summary>
        /// Marker colour.
        /// </summary>
        public Color colour_ { get; private set; }

        /// <summary>
        /// Get marker with style and colour.
        /// <param name="style">The style.</param>
        /// <param name="colour">The collour.</param>
        /// <returns>New spot marker.</returns>
        /// </summary>
        public static SpotMarker getMarker(ScanViewLib.MarkerStyles style, System.Drawing.Color colour)
        {
            // The setters are private, so a marker with a given style and colour can only be built
            // through this factory.
            SpotMarker marker = new SpotMarker();
            marker.style_ = style;
            marker.colour_ = colour;
            return marker;
        }

        /// <summary>
        /// Get marker style for specific 
        /// <param name="markerType">Which 'type' of marker we require e.g. survey, msms.</param>
        /// <returns>New spot marker.</returns>
        /// </summary>
        public static SpotMarker getMarker(string markerType)
        {
            // string.Equals is ordinal and case-sensitive, so "stsurvey" misses every case and
            // falls through to the default; a null markerType throws NullReferenceException.
            if (markerType.Equals("stSurvey"))
            {
                // Three-argument FromArgb takes red, green and blue at full alpha, so this is
                // opaque red; the fallthrough default returns this same marker.
                return getMarker(ScanViewLib.MarkerStyles.msUpTriangle, Color.FromArgb(255, 0, 0));
            }

            if (markerType.Equals("stMSMS"))
            {
                return getMarker(ScanViewLib.MarkerStyles.msCircle, Color.FromArgb(255, 0, 0));
            }

            if (markerType.Equals("stZoom"))
            {
                return getMarker(ScanViewLib.MarkerStyles.msLine, Color.FromArgb(255, 0, 0));
            }
            if (markerType.Equals("stCalibrate"))
            {
                // Calibrate shares the line style with zoom and differs only in colour, (200, 255,
                // 0) versus red, so the two line markers stay distinguishable.
                return getMarker(ScanViewLib.MarkerStyles.msLine, Color.FromArgb(200, 255, 0));
            }

            // Default.
            return getMarker(ScanViewLib.MarkerStyles.msUpTriangle, Color.FromArgb(255, 0, 0));
        }
    }

}
