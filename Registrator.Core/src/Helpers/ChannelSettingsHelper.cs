/*
 * Builds the change list for a channel edit: the one method compares a stored channel with the
 * values submitted in the edit form and returns only the properties that differ, each paired with
 * its new value as display text. Boolean flags go through the LocaleExtension bool converter, so
 * they appear as on/off words, while numbers go through ToString. The ChannelProperty keys it
 * emits are the ones LocaleExtension turns into captions.
 */
using Registrator.Core.EventLog;
using Registrator.Core.Localization;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using System.Collections.Generic;

namespace Registrator.Core.Helpers
{
    public static class ChannelSettingsHelper
    {    
        /// <summary>
        /// Preconditions: oldChannel, its Register, DeviceConfig and Settings, and form must be
        /// non-null, or the comparisons throw NullReferenceException. Only new values are recorded,
        /// never old ones. The result order follows the checks below, and with no differences the
        /// array is empty.
        /// </summary>
        public static PropertyWrapper<ChannelProperty>[] CheckChangesWithValues(Channel oldChannel, EditChannelForm form,string newDeviceName)
        {
            List<PropertyWrapper<ChannelProperty>> returnValue = new List<PropertyWrapper<ChannelProperty>>();

            if (oldChannel.Name != form.Name)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.Name, form.Name));
            }

            if (oldChannel.Number != form.Number)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.Number, form.Number.ToString()));
            }

            if (oldChannel.MeasureType != form.MeasureType)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.MeasureType, form.MeasureType));
            }

            if (oldChannel.IsRecord != form.IsRecord)
            {
                // IsRecord is reported under the WriteToDb key; e.g. switching recording on yields
                // (WriteToDb, "Вкл").
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.WriteToDb, form.IsRecord.GetLocale()));
            }

            if (oldChannel.Color != form.Color)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.Color, form.Color));
            }

            // The stored side is the Code of the Register object while the form carries only the
            // code, and the recorded value is that code as text.
            if (oldChannel.Register.Code != form.ParameterCode)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.InputParameter, form.ParameterCode.ToString()));
            }

            // The device is compared by id but reported by newDeviceName, so the caller must pass
            // the name that belongs to form.DeviceId; the name is not used anywhere else.
            if (oldChannel.DeviceConfig.Id != form.DeviceId)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.InputModule, newDeviceName));
            }

            if (oldChannel.Settings.AlarmMaxEnable != form.AlarmMaxEnable)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.AlarmMaxEnable, form.AlarmMaxEnable.GetLocale()));
            }

            if (oldChannel.Settings.AlarmMinEnable != form.AlarmMinEnable)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.AlarmMinEnable, form.AlarmMinEnable.GetLocale()));
            }

            if (oldChannel.Settings.WarningMaxEnable != form.WarningMaxEnable)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.WarningMaxEnable, form.WarningMaxEnable.GetLocale()));
            }

            if (oldChannel.Settings.WarningMinEnable != form.WarningMinEnable)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.WarningMinEnable, form.WarningMinEnable.GetLocale()));
            }

            // Thresholds are compared with != on the raw values, so any difference, however small,
            // produces an entry.
            if (oldChannel.Settings.AlarmMaxValue != form.AlarmMax)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.AlarmMaxValue, form.AlarmMax.ToString()));
            }

            if (oldChannel.Settings.AlarmMinValue != form.AlarmMin)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.AlarmMinValue, form.AlarmMin.ToString()));
            }

            if (oldChannel.Settings.WarningMaxValue != form.WarningMax)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.WarningMaxValue, form.WarningMax.ToString()));
            }

            if (oldChannel.Settings.WarningMinValue != form.WarningMin)
            {
                returnValue.Add(new PropertyWrapper<ChannelProperty>(ChannelProperty.WarningMinValue, form.WarningMin.ToString()));
            }

            return returnValue.ToArray();
        }
    }
}
