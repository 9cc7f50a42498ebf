// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res (Android is the
// host and is not on this machine): Context with its system services, intents and broadcasts delivered to
// registered receivers, started activities recorded, and resources looked up in tables the app's resource
// layer fills (colours, dimensions) with drawables as placeholders that remember their id.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Util;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string PowerService = "power";
        public const string UsbService = "usb";
        public const string WifiService = "wifi";

        private static readonly object sync = new object();
        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        private static readonly List<Intent> startedActivities = new List<Intent>();
        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private static readonly ContentResolver contentResolver = new ContentResolver();
        private static readonly Resources resources = new Resources();

        protected Context()
        {
        }

        /// <summary>The intents that StartActivity was asked for (settings screens...), oldest first.</summary>
        public static IReadOnlyList<Intent> StartedActivities
        {
            get
            {
                lock (sync)
                {
                    return startedActivities.ToArray();
                }
            }
        }

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual ContentResolver ContentResolver => contentResolver;

        public virtual Resources Resources => resources;

        public virtual Resources.Theme Theme => resources.DefaultTheme;

        /// <summary>The app's files folder: <see cref="Android.App.Application.FilesPath"/>, which the host sets.</summary>
        public virtual Java.IO.File FilesDir
        {
            get
            {
                System.IO.Directory.CreateDirectory(Android.App.Application.FilesPath);
                return new Java.IO.File(Android.App.Application.FilesPath);
            }
        }

        /// <summary>
        /// The device's system services, one of each for the whole process (so the host and tests see the
        /// same managers the app gets). An unknown name gives null, as on a device without that service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (sync)
            {
                if (services.TryGetValue(name, out var service))
                {
                    return service;
                }

                service = CreateService(name);
                if (service != null)
                {
                    services[name] = service;
                }

                return service;
            }
        }

        private static Java.Lang.Object CreateService(string name)
        {
            switch (name)
            {
                case AlarmService:
                    return new Android.App.AlarmManager();
                case ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case PowerService:
                    return new Android.OS.PowerManager();
                case UsbService:
                    return new Android.Hardware.Usb.UsbManager();
                case WifiService:
                    return new Android.Net.Wifi.WifiManager();
                case "ethernet":
                    return new Android.Net.EthernetManager();
                default:
                    return null;
            }
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id, Theme);

        public int GetColor(int id) => Resources.GetColor(id, Theme);

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);

        public virtual void StartActivity(Intent intent)
        {
            lock (sync)
            {
                startedActivities.Add(intent);
            }
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (sync)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }

            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (sync)
            {
                receivers.RemoveAll(r => r.Key == receiver);
            }
        }

        /// <summary>Delivers the intent, on the calling thread, to each registered receiver whose filter has its action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (sync)
            {
                targets = receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
            }

            foreach (var receiver in targets)
            {
                receiver.OnReceive(this, intent);
            }
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        public Context BaseContext { get; }
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) =>
            extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        public bool GetBooleanExtra(string name, bool defaultValue) =>
            extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;

        public override string ToString() => $"Intent {{ act={Action} }}";
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => actions.Add(action);

        public bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources. Colour and dimension values come from <see cref="Colors"/> and
    /// <see cref="Dimensions"/>, which the app's resource layer fills from its values files (keyed by the
    /// generated resource ids); an id that is not there throws <see cref="NotFoundException"/> as on a device.
    /// Drawables are placeholders that keep their resource id.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public static readonly Dictionary<int, int> Colors = new Dictionary<int, int>();
        public static readonly Dictionary<int, float> Dimensions = new Dictionary<int, float>();

        internal Resources()
        {
            DefaultTheme = new Theme(this);
        }

        internal Theme DefaultTheme { get; }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Android.Graphics.Drawables.Drawable(id);

        public float GetDimension(int id)
        {
            lock (Dimensions)
            {
                if (Dimensions.TryGetValue(id, out var value))
                {
                    return value;
                }
            }

            throw new NotFoundException($"Resource ID #0x{id:x}");
        }

        public int GetColor(int id, Theme theme)
        {
            lock (Colors)
            {
                if (Colors.TryGetValue(id, out var value))
                {
                    return value;
                }
            }

            throw new NotFoundException($"Resource ID #0x{id:x}");
        }

        public sealed class Theme : Java.Lang.Object
        {
            internal Theme(Resources resources)
            {
            }
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }
    }

    /// <summary>
    /// The attribute values of an attribute set for the attributes asked for (a styleable): index i is
    /// attrs[i], found by the attribute's resource id in the set.
    /// </summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly string[] values;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            values = new string[attrs?.Length ?? 0];
            if (set == null)
            {
                return;
            }

            for (var i = 0; i < set.AttributeCount; i++)
            {
                var index = System.Array.IndexOf(attrs, set.GetAttributeNameResource(i));
                if (index >= 0)
                {
                    values[index] = set.GetAttributeValue(i);
                }
            }
        }

        private string Value(int index) => index >= 0 && index < values.Length ? values[index] : null;

        public string GetString(int index) => Value(index);

        public int GetInt(int index, int defValue)
        {
            var value = Value(index);
            if (value == null)
            {
                return defValue;
            }

            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ToInt32(value.Substring(2), 16);
            }

            return int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : defValue;
        }

        public bool GetBoolean(int index, bool defValue)
        {
            var value = Value(index);
            return value == null ? defValue : string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A drawable reference (@drawable/..., @color/... as its resolved id) gives a placeholder drawable.</summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int index)
        {
            var value = Value(index);
            if (value == null)
            {
                return null;
            }

            int.TryParse(value.TrimStart('@'), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var id);
            return new Android.Graphics.Drawables.Drawable(id);
        }

        public void Recycle()
        {
        }
    }
}
