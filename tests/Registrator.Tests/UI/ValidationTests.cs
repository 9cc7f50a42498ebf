/*
 * Exercises the edit screens' field rules by setting each field's Value and reading its IsValid,
 * mostly at the values on either side of each bound. Navigation and the services the rules do not
 * depend on are Fake proxies. The factory number for the reset key comes through the Mvx
 * container.
 */
using System;
using System.Linq;
using Registrator.Core.Settings;
using Registrator.Core.Users;
using Registrator.UI;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.ViewModels;
using MvvmCross;
using Xunit;

namespace Registrator.Tests.UI
{
    /// <summary>
    /// The rules the edit screens check their fields with, through the screens' own models.
    /// </summary>
    [Collection("Mvx")]
    public class ValidationTests
    {
        /// <summary>
        /// One proxy serves every screen here; its calls are never checked.
        /// </summary>
        private readonly ICustomNavigation navigation = Fake.Of<ICustomNavigation>();

        [Fact]
        public void Module_connection_takes_modbus_address_1_to_255_register_0_to_65535_ip_port_1_to_10000_timeout_100_to_100000()
        {
            var module = new ModuleDialogModel();
            // Each local helper writes a value and returns the verdict, so every boundary check
            // takes one call.
            bool Address(uint v) { module.Address.Value = v; return module.Address.IsValid; }
            bool Port(uint v) { module.Port.Value = v; return module.Port.IsValid; }
            bool TimeOut(uint v) { module.TimeOut.Value = v; return module.TimeOut.IsValid; }
            bool Ip(string v) { module.NetworkAddress.Value = v; return module.NetworkAddress.IsValid; }

            // Both ends of each range are accepted and the value just past each end is refused;
            // for example, address 0 and 256 fail while 1 and 255 pass.
            Assert.False(Address(0)); Assert.True(Address(1)); Assert.True(Address(255)); Assert.False(Address(256));
            Assert.False(Port(0)); Assert.True(Port(502)); Assert.True(Port(10000)); Assert.False(Port(10001));
            Assert.False(TimeOut(99)); Assert.True(TimeOut(100)); Assert.True(TimeOut(100000)); Assert.False(TimeOut(100001));
            // An address needs four numeric parts: three parts fail, and so does text that is not
            // numeric.
            Assert.True(Ip("127.0.0.1")); Assert.False(Ip("127.0.0")); Assert.False(Ip("адрес"));

            var param = new ParamEditViewModel(navigation, null, null);
            bool Register(int v) { param.Address.Value = v; return param.Address.IsValid; }
            Assert.False(Register(-1)); Assert.True(Register(0)); Assert.True(Register(65535)); Assert.False(Register(65536));
        }

        [Fact]
        public void Channel_limits_must_rise_from_alarm_min_through_warnings_to_alarm_max_counting_only_enabled_ones()
        {
            var channel = new ChannelEditModel(1);
            // All four limits are made editable so that each takes part in the ordering check.
            foreach (var limit in new[] { channel.AlarmMinValue, channel.WarningMinValue, channel.WarningMaxValue, channel.AlarmMaxValue })
                limit.IsEditable = true;
            channel.AlarmMinValue.Value = 0;
            channel.WarningMinValue.Value = 10;
            channel.WarningMaxValue.Value = 90;
            channel.AlarmMaxValue.Value = 100;
            Assert.True(channel.AlarmMaxValue.IsValid && channel.WarningMaxValue.IsValid);

            // A warning max of 110 now lies above the alarm max of 100, and both fields report the
            // conflict.
            channel.WarningMaxValue.Value = 110;
            Assert.False(channel.WarningMaxValue.IsValid);
            Assert.False(channel.AlarmMaxValue.IsValid);

            // Once alarm max is no longer editable it is left out of the check, so no enabled
            // limit lies above warning max and 110 passes.
            channel.AlarmMaxValue.IsEditable = false;
            Assert.True(channel.WarningMaxValue.IsValid);
        }

        [Fact]
        public void Archive_period_must_run_forward_and_span_no_more_than_the_allowed_days()
        {
            var filter = new DialogDateTimeFilterViewModel(navigation);
            var start = new DateTime(2024, 3, 1, 8, 0, 0);
            // Opens the filter on a one-day period from start; with the limit argument of 7, a
            // span of ten days is refused and exactly seven days is accepted.
            filter.Prepare(new DialogDateTimeFilterModel(start, start.AddDays(1), DateTimeFilterType.DateTime, null, 7));

            filter.FinishDate = start.AddDays(10);
            Assert.False(filter.SaveButtonVisibility);
            filter.FinishDate = start.AddDays(7);
            Assert.True(filter.SaveButtonVisibility);
            // A finish before the start hides the save button as well.
            filter.FinishDate = start.AddHours(-1);
            Assert.False(filter.SaveButtonVisibility);
        }

        [Fact]
        public void Poll_period_of_10_to_600_seconds_is_saved_and_logged_others_are_refused()
        {
            // Holds what the fake settings store, starting at 60, so a refused value leaves it
            // untouched.
            var period = 60;
            var settings = Fake.Of<ISettingsFacade>((name, args) =>
            {
                if (name == "SetRequestPeriod") period = (int)args[0];
                if (name == "get_RequestPeriod") return period;
                return null;
            });
            var log = Fake.Of<Registrator.Core.EventLog.IRegistratorEventLog>();
            var screen = new RegistratorSettingsViewModel(navigation, settings, null, null, null, log, null);

            screen.IntervalCall.Value = 5;
            Assert.False(screen.IntervalCall.IsValid);
            // 601 lies outside 10 to 600, so nothing is saved and period stays at 60.
            screen.IntervalCall.Value = 601;
            Assert.Equal(60, period);

            screen.IntervalCall.Value = 600;
            Assert.Equal(600, period);
            // Saving 600 logs exactly one change, and that change holds one property whose value
            // is the text 600.
            var logged = (Registrator.Core.EventLog.PropertyWrapper<Registrator.Core.Helpers.RegistratorProperty>[])Fake.Of(log).ArgsOf("LogSettingsChanged").Single()[0];
            Assert.Equal("600", Assert.Single(logged).Value);
        }

        [Fact]
        public void A_user_password_has_3_to_65_characters_and_its_repeat_must_match()
        {
            var user = new UserEditViewModel(navigation, Fake.Of<IUserManager>());
            user.Password.Value = "ab";
            Assert.False(user.Password.IsValid);
            // 66 characters is one past the upper bound of 65, just as "ab" was one below the
            // lower bound of 3.
            user.Password.Value = new string('x', 66);
            Assert.False(user.Password.IsValid);
            user.Password.Value = "abc";
            Assert.True(user.Password.IsValid);

            // The repeat is judged against the current password, abc.
            user.RepeatPassword.Value = "abd";
            Assert.False(user.RepeatPassword.IsValid);
            user.RepeatPassword.Value = "abc";
            Assert.True(user.RepeatPassword.IsValid);
        }

        [Fact]
        public void Admin_password_reset_takes_only_the_last_five_characters_of_the_factory_number_as_key()
        {
            // Registered before the screen is built, because the screen takes only navigation and
            // the user manager. The valid key is the factory number's last five characters, 12345.
            Mvx.IoCProvider.RegisterSingleton(Fake.Of<ISystemSettings>((name, args) => name == "get_FactoryNumber" ? "RG-0012345" : null));
            var reset = new DialogResetAdminPasswordViewModel(navigation, Fake.Of<IUserManager>());

            reset.Key.Value = "2345";
            Assert.False(reset.Key.IsValid);
            // The seven characters that include the leading zeros are refused, as is the
            // four-character tail.
            reset.Key.Value = "0012345";
            Assert.False(reset.Key.IsValid);
            reset.Key.Value = "12345";
            Assert.True(reset.Key.IsValid);
        }
    }
}
