/*
 * Compares two snapshots of the recorder's general settings and returns the changed ones, with new
 * values rendered as text, for journal messages. Only name, time, export type and request period
 * are compared. IsExportChannelGroupsEnabled and Archiving are carried in the snapshot but never
 * produce an entry here.
 */
using Registrator.Core.EventLog;
using Registrator.Core.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.Core.Helpers
{
    public class RegistratorSettingsHelper
    {

        public static PropertyWrapper<RegistratorProperty>[] CheckChanges(RegistratorSettingsState oldState, RegistratorSettingsState newState)
        {
            var lstModified = new List<PropertyWrapper<RegistratorProperty>>();

            if (oldState.Name != newState.Name)
            {
                lstModified.Add(new PropertyWrapper<RegistratorProperty>(RegistratorProperty.Name, newState.Name));
            }
            if (oldState.Time != newState.Time)
            {
                // Time is compared as a full DateTime, so a difference of a single tick counts,
                // but the logged text shows only whole seconds in the pattern HH:mm:ss dd.MM.yyyy.
                lstModified.Add(new PropertyWrapper<RegistratorProperty>(RegistratorProperty.Time, newState.Time.ToString("HH:mm:ss dd.MM.yyyy")));
            }
            if (oldState.ExporType != newState.ExporType)
            {
                // The export type is logged by its localized name from GetLocale.
                lstModified.Add(new PropertyWrapper<RegistratorProperty>(RegistratorProperty.ExportType, newState.ExporType.GetLocale()));
            }
            if (oldState.RequestPeriod != newState.RequestPeriod)
            {
                lstModified.Add(new PropertyWrapper<RegistratorProperty>(RegistratorProperty.RequestPeriod, newState.RequestPeriod.ToString()));
            }

            return lstModified.ToArray();
        }

        /// <summary>
        /// Immutable snapshot that the caller builds before and after editing.
        /// </summary>
        public class RegistratorSettingsState
        {
            public string Name { get; }
            public DateTime Time { get; }
            public Settings.ExportFileFormat ExporType { get; }
            public int RequestPeriod { get; }
            public bool IsExportChannelGroupsEnabled { get; }
            public bool Archiving { get; }

            public RegistratorSettingsState(string name, DateTime dt, Settings.ExportFileFormat type, int period,
                bool isExportChannelGroupsEnabled, bool archiving)
            {
                Name = name;
                Time = dt;
                ExporType = type;
                RequestPeriod = period;
                IsExportChannelGroupsEnabled = isExportChannelGroupsEnabled;
                Archiving = archiving;
            }
        }
    }
}
