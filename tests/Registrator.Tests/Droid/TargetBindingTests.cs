/*
 * Checks the custom target bindings that the app's Setup registers. Each test instance fills a
 * fresh registry through a Setup subclass. Each test then asks that registry for the binding of a
 * view and a property name, pushes a value into it and reads the view back. Views are either built
 * in code on the application context or taken from an inflated app layout, for the custom view
 * types. A property name that has no factory for the view's type fails the test at the lookup,
 * before any value is set.
 */
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.Design.Button;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Droid.Support.V7.AppCompat.Widget;
using Registrator.Droid;
using Registrator.Droid.Customs;
using Registrator.Droid.Fragments;
using Registrator.UI.Models;
using Xunit;

namespace Registrator.Tests.Droid
{
    /// <summary>
    /// The app's custom target bindings, as Setup registers them: the binding a layout gets for a view and a
    /// property name sets the view from a value.
    /// </summary>
    public class TargetBindingTests
    {
        /// <summary>
        /// One application context serves every test; the views built on it are never added to a
        /// window, so the tests check only view properties.
        /// </summary>
        private static readonly Context Context = Application.Context;
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own registry,
        /// and bindings from one test cannot reach another.
        /// </summary>
        private readonly MvxTargetBindingFactoryRegistry registry = new MvxTargetBindingFactoryRegistry();

        public TargetBindingTests()
        {
            // Registers the app's factories into this test's registry through the nested subclass,
            // which exposes Setup's protected fill step.
            new BindingSetup().Fill(registry);
        }

        /// <summary>
        /// The assert message names the property and the view type, so a missing registration
        /// points to the exact pair. SetValue then pushes the value into the view the binding was
        /// created for.
        /// </summary>
        private void Set(object view, string property, object value)
        {
            Assert.True(registry.TryCreateBinding(view, property, out var binding), $"{property} on {view.GetType().Name}");
            binding.SetValue(value);
        }

        /// <summary>
        /// Inflates the whole layout with no parent (attachToRoot false) and keeps only the child
        /// with the given id. An id that is not in that layout yields null, and the first Set on it
        /// then fails.
        /// </summary>
        private static T Inflated<T>(int layout, int id) where T : View =>
            LayoutInflater.From(Context).Inflate(layout, null, false).FindViewById<T>(id);

        [Fact]
        public void CustomProgress_SetsBarAndPercentText_NegativeIgnored()
        {
            var bar = new ProgressBar(Context, null);
            var text = new TextView(Context, null);
            var attempt = new TextView(Context, null);

            Set(bar, "CustomProgress", 42);
            // Binding -1 after 42 must leave the bar at 42, so a negative progress is dropped
            // rather than applied.
            Set(bar, "CustomProgress", -1);
            // On a TextView the same property shows the number with a percent sign: 42 gives
            // "42%".
            Set(text, "CustomProgress", 42);
            // This property passes the string through to the text unchanged.
            Set(attempt, "CustomProgressAndAttempt", "Попытка 2 из 3");

            Assert.Equal(42, bar.Progress);
            Assert.Equal("42%", text.Text);
            Assert.Equal("Попытка 2 из 3", attempt.Text);
        }

        [Fact]
        public void Visibility_CustomHides_GoneRemoves_ChannelErrorShowsOnError()
        {
            var custom = new View(Context, null);
            var gone = new View(Context, null);
            var error = Inflated<TextView>(Resource.Layout.ItemListChannelsViews, Resource.Id.value);

            // False gives Invisible (space kept) for CustomVisibility but Gone (space removed) for
            // GoneVisibility. ChannelErrorState is inverted: true hides the view.
            Set(custom, "CustomVisibility", false);
            Set(gone, "GoneVisibility", false);
            Set(error, "ChannelErrorState", true);
            Assert.Equal(ViewStates.Invisible, custom.Visibility);
            Assert.Equal(ViewStates.Gone, gone.Visibility);
            Assert.Equal(ViewStates.Invisible, error.Visibility);

            // The second half reuses the same views, so each binding must also restore Visible,
            // not only hide.
            Set(custom, "CustomVisibility", true);
            Set(gone, "GoneVisibility", true);
            Set(error, "ChannelErrorState", false);
            Assert.Equal(ViewStates.Visible, custom.Visibility);
            Assert.Equal(ViewStates.Visible, gone.Visibility);
            Assert.Equal(ViewStates.Visible, error.Visibility);
        }

        [Fact]
        public void Colour_SetsBackgroundTextColourAndButtonFilter()
        {
            var view = new View(Context, null);
            var text = new TextView(Context, null);
            // A device gives a material button its background; the binding tints it.
            var button = new MaterialButton(Context, null) { Background = Context.GetDrawable(Resource.Drawable.round_corner) };

            // One Color property acts by view type: a plain view gets a new ColorDrawable
            // background, while the button keeps its drawable and gets a colour filter.
            Set(view, "Color", "#FF0000");
            Set(text, "TextColor", "#00FF00");
            Set(button, "Color", "#0000FF");

            Assert.Equal(Color.ParseColor("#FF0000"), Assert.IsType<ColorDrawable>(view.Background).Color);
            Assert.Equal(Color.ParseColor("#00FF00"), text.CurrentTextColor);
            Assert.Equal(Color.ParseColor("#0000FF"), button.Background.FilterColor);
        }

        [Fact]
        public void ChannelState_SetsTileBackgroundAndLimitArrow()
        {
            var tile = Inflated<ChannelConstraintLayout>(Resource.Layout.ItemListChannelsViews, Resource.Id.channel_layout);
            var arrow = Inflated<ValueChangePicture>(Resource.Layout.ItemListChannelsViews, Resource.Id.upper_limit);

            Set(tile, "ChannelState", (int)ChannelConstraintLayout.ChannelStateEnum.Warning);
            Set(arrow, "ChannelState", (int)ValueChangePicture.StateEnum.red);

            // colors.xml: WarningBackground #FFF9A825.
            Assert.Equal(Color.ParseColor("#FFF9A825"), Assert.IsType<ColorDrawable>(tile.Background).Color);
            Assert.Equal(ValueChangePicture.StateEnum.red, arrow.State);
        }

        [Fact]
        public void UsbState_ShowsDaysLeftTextAndIcon()
        {
            var text = new TextView(Context, null);
            var icon = new ImageView(Context, null);

            // Binds the same days value to a text and an icon, so both are checked together for
            // each case.
            void Check(long days, string expectedText, int expectedIcon)
            {
                Set(text, "UsbState", days);
                Set(icon, "UsbState", days);
                Assert.Equal(expectedText, text.Text);
                Assert.Equal(expectedIcon, icon.ImageResource);
            }

            // Traced cases: -1 shows absent with the unknown icon, 0 shows full with critical, 5
            // is still a warning while 6 is normal, so the warning band ends at 5 days. 5000 is
            // displayed as 999, so the shown count is capped.
            Check(-1, "Отсутствует", Resource.Drawable.unknown);
            Check(0, "Заполнено", Resource.Drawable.critical);
            Check(5, "Ост.дней: 5", Resource.Drawable.warning);
            Check(6, "Ост.дней: 6", Resource.Drawable.normal);
            Check(5000, "Ост.дней: 999", Resource.Drawable.normal);
        }

        [Fact]
        public void RelayState_SetsRelayPicture()
        {
            var relay = Inflated<RelayPicture>(Resource.Layout.ItemListChannelsViews, Resource.Id.relayPicture1);

            Set(relay, "RelayState", ChannelRelayModel.UiRelayState.On);
            Assert.Equal(ChannelRelayModel.UiRelayState.On, relay.State);

            Set(relay, "RelayState", ChannelRelayModel.UiRelayState.Error);
            Assert.Equal(ChannelRelayModel.UiRelayState.Error, relay.State);

            // Hidden with no relay; a hidden view is not drawn, yet a state with a relay shows it again.
            Set(relay, "RelayState", ChannelRelayModel.UiRelayState.Nope);
            // OnDraw is protected, so reflection calls it with a bare Canvas to run the drawing
            // path in the Nope state.
            typeof(RelayPicture).GetMethod("OnDraw", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(relay, new object[] { new Canvas() });
            Assert.Equal(ViewStates.Invisible, relay.Visibility);
            Set(relay, "RelayState", ChannelRelayModel.UiRelayState.On);
            Assert.Equal(ViewStates.Visible, relay.Visibility);
        }

        [Fact]
        public void Enabled_DisablesCheckBoxSpinnerAndTextFields()
        {
            var check = new CheckBox(Context, null);
            var spinner = new MvxAppCompatSpinner(Context, null);
            var edit = new EditText(Context, null);
            var validation = new EditTextValidationView(Context, null);

            // All four controls take the same Enabled property. The EditText is also greyed, and
            // the validation view passes the flag to its inner Value field.
            Set(check, "Enabled", false);
            Set(spinner, "Enabled", false);
            Set(edit, "Enabled", false);
            Set(validation, "Enabled", false);

            Assert.False(check.Enabled);
            Assert.False(spinner.Enabled);
            Assert.False(edit.Enabled);
            Assert.Equal(Color.Gray, edit.CurrentTextColor);
            Assert.False(validation.Value.Enabled);
        }

        [Fact]
        public void ValidationViews_SetTextErrorAndLimitSwitch()
        {
            var field = new EditTextValidationView(Context, null);
            // alarm_max in the interval edit layout is an EditLimitValidationView with a child
            // CheckBox and a Value field.
            var limit = Inflated<EditLimitValidationView>(Resource.Layout.fragment_interval_edit, Resource.Id.alarm_max);

            // The text goes to the Value field and the message to ErrorMsg. IsValidate false makes
            // ErrorMsg visible. IsEnableLimit false both unchecks the limit's CheckBox and
            // disables its value field.
            Set(field, "ValidateText", "12");
            Set(field, "ValidateErrorMsg", "Неверное значение");
            Set(field, "IsValidate", false);
            Set(limit, "IsEnableLimit", false);

            Assert.Equal("12", field.Value.Text);
            Assert.Equal("Неверное значение", field.ErrorMsg.Text);
            Assert.Equal(ViewStates.Visible, field.ErrorMsg.Visibility);
            Assert.False(limit.CheckBox.Checked);
            Assert.False(limit.Value.Enabled);
        }

        [Fact]
        public void Text_SetsEditTextAndEventCount_SpinnerSelectedSetsBackground()
        {
            var edit = new EditText(Context, null);
            var events = new EventView(Context, null);
            var item = new View(Context, null);

            Set(edit, "Text", "Насос 1");
            // On EventView, Text takes a number: 7 sets both the Events count and the shown text
            // "7".
            Set(events, "Text", 7);
            // SpinnerSelected true sets the spinner_logger_select drawable as the background,
            // compared below by its ResourceId.
            Set(item, "SpinnerSelected", true);

            Assert.Equal("Насос 1", edit.Text);
            Assert.Equal(7, events.Events);
            Assert.Equal("7", events.Text);
            Assert.Equal(Resource.Drawable.spinner_logger_select, item.Background.ResourceId);
        }

        /// <summary>The app's Setup, to fill a registry as the Setup phase does.</summary>
        private sealed class BindingSetup : Setup
        {
            /// <summary>
            /// Makes the protected FillTargetFactories callable from the test constructor.
            /// </summary>
            public void Fill(IMvxTargetBindingFactoryRegistry target) => FillTargetFactories(target);
        }
    }
}
