// Stand-in for the Android device (Mono.Android and MonoGame's Android-only AndroidGameActivity):
// only the members that the launcher and the core call, plus what the host needs to create an
// activity and hand it readings, fixes and menus. Not Android itself.
using System;
using System.Collections.Generic;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Views;

namespace Java.Lang
{
    public class Object { }
}

namespace Android.Runtime
{
    public class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Content.PM
{
    public enum LaunchMode { SingleInstance = 3 }

    public enum ScreenOrientation { Sensor = 4 }

    [Flags]
    public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.Views
{
    public class View : Java.Lang.Object { }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    /// <summary>The plain menu that the host hands to OnCreateOptionsMenu.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();

        /// <summary>
        /// Keeps only the id; Android's menu also keeps the group, order and title of each item.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem { ItemId = itemId };
            Items.Add(item);
            return item;
        }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
    }
}

namespace Android.Hardware
{
    public enum SensorDelay { Game = 1 }

    public enum SensorStatus { }

    public class Sensor : Java.Lang.Object { }

    public class SensorEvent : Java.Lang.Object
    {
        public IList<float> Values;
    }

    public interface ISensorEventListener
    {
        void OnSensorChanged(SensorEvent e);
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
    }

    public class SensorManager : Java.Lang.Object
    {
        /// <summary>The listeners registered here, to which the device side hands readings.</summary>
        public readonly List<ISensorEventListener> Listeners = new List<ISensorEventListener>();

        /// <summary>
        /// Ignores the sensor and the rate and always returns true; Android's registerListener
        /// returns false when the sensor cannot be enabled.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
        {
            Listeners.Add(listener);
            return true;
        }
    }
}

namespace Android.Locations
{
    public enum Availability { }

    public class Location : Java.Lang.Object
    {
        public double Latitude;
        public double Longitude;
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        /// <summary>The listeners registered here, to which the device side hands fixes.</summary>
        public readonly List<ILocationListener> Listeners = new List<ILocationListener>();

        /// <summary>
        /// Ignores the provider, time and distance; Android throws for an unknown provider and
        /// spaces updates by minTime and minDistance.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            Listeners.Add(listener);
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label, Icon, Theme;
        public bool MainLauncher, AlwaysRetainTaskState;
        public Content.PM.LaunchMode LaunchMode;
        public Content.PM.ScreenOrientation ScreenOrientation;
        public Content.PM.ConfigChanges ConfigurationChanges;
    }

    public class Activity : Java.Lang.Object
    {
        readonly SensorManager sensorManager = new SensorManager();
        readonly LocationManager locationManager = new LocationManager();

        /// <summary>The host's entry: Android creates the activity and calls OnCreate.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>
        /// Empty here; Android puts the view on screen.
        /// </summary>
        public void SetContentView(View view) { }

        public Java.Lang.Object GetSystemService(string name)
        {
            return name == "sensor" ? sensorManager : name == "location" ? locationManager : (Java.Lang.Object)null;
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity { }
}
