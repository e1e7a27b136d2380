/*
 * Hosts a game whose real logic lives in a DLL loaded from device storage at run time. The
 * activity creates LauncherGame, which on LoadContent searches storage folders for an
 * "IXBETRA.Libs" folder, loads GameDreamFactoryAndroidCore.dll from it and builds the core object.
 * Update, Draw, UnloadContent, sensor, location and menu events are then forwarded to that object
 * through MethodInfo fields found by name. Until the core loads, every forwarder is skipped
 * because its MethodInfo is null. If the folder is missing, Draw shows the paths searched instead.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Hardware;
using Android.Locations;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace GameDreamFactoryLauncher
{
    [Activity(Label = "游戏梦工厂"
    , MainLauncher = true, Icon = "@drawable/icon", Theme = "@style/Theme.Splash"
    , AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleInstance, ScreenOrientation = ScreenOrientation.Sensor
    , ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class Activity1 : Microsoft.Xna.Framework.AndroidGameActivity
    {
        /// <summary>
        /// Set in OnCreate before LauncherGame is built, because LoadContent passes it as the last
        /// argument to the core game's constructor.
        /// </summary>
        public static AndroidGameActivity Current;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Current = this;
            var game = new LauncherGame();
            // The game's View service must be the content view before Run starts the loop.
            // LoadContent, and with it the core load, runs after this.
            SetContentView(game.Services.GetService(typeof(View)) as View);
            game.Run();
        }



        /// <summary>
        /// Each call registers a new GameSensorListener, which forwards readings to the core game's
        /// OnSensorChanged.
        /// </summary>
        public void RegisterListener(Sensor sensor, SensorDelay delay)
        {
            (GetSystemService("sensor") as SensorManager).RegisterListener(new GameSensorListener(), sensor, delay);
        }
        /// <summary>
        /// 参照: https://developer.android.com/training/basics/location/retrieve-current.html
        /// 在Android 4.0(API 14)之前的版本，提供者设置器应该是 LocationManager.NETWORK_PROVIDER 或 LocationManager.GPS_PROVIDER
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance)
        {
            // 参数参照: http://developer.android.com/reference/android/location/LocationManager.html#requestLocationUpdates%28%29
            (GetSystemService("location") as LocationManager).RequestLocationUpdates(provider, 16L, 0.0f, new GameLocationListener());
        }

        /// <summary>
        /// The menu goes to the core game's OnCreateOptionsMenu only once LoadContent has found
        /// that method. The core's return value is discarded and the base result is returned.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (LauncherGame.Instance != null && LauncherGame.Instance.CreateOptionsMenuMethod != null)
            {
                LauncherGame.Instance.CreateOptionsMenuMethod.Invoke(LauncherGame.Instance.CoreGame, new object[] { menu });
            }
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Forwards the same way as OnCreateOptionsMenu: the core's return value is ignored and the
        /// base decides.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (LauncherGame.Instance != null && LauncherGame.Instance.OptionsItemSelectedMethod != null)
            {
                LauncherGame.Instance.OptionsItemSelectedMethod.Invoke(LauncherGame.Instance.CoreGame, new object[] { item });
            }
            return base.OnOptionsItemSelected(item);
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so it can implement the Java listener interface that
    /// SensorManager expects.
    /// </summary>
    public class GameSensorListener : Java.Lang.Object, ISensorEventListener
    {
        public void OnSensorChanged(SensorEvent sensorEvent)
        {
            if ( LauncherGame.Instance != null 
            && LauncherGame.Instance.SensorChangedMethod != null)
            {                
                LauncherGame.Instance.SensorChangedMethod.Invoke(LauncherGame.Instance.CoreGame, new object[] { sensorEvent });
            }
        }

        /// <summary>
        /// Accuracy changes are not forwarded to the core game.
        /// </summary>
        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {

        }
    }


    /// <summary>
    /// Only location fixes are forwarded. The provider and status callbacks are left empty.
    /// </summary>
    public class GameLocationListener : Java.Lang.Object, ILocationListener
    {

        public void OnLocationChanged(Location location)
        {
            if ( LauncherGame.Instance != null 
            && LauncherGame.Instance.LocationChangedMethod != null)
            {                
                LauncherGame.Instance.LocationChangedMethod.Invoke(LauncherGame.Instance.CoreGame, new object[] { location });
            }
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
    }

    /// <summary>
    /// Wraps a core game object of a type found at run time. The core's methods run inside this
    /// Game's loop, and this class draws an error screen when the core can't be loaded.
    /// </summary>
    public class LauncherGame : Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Null until LoadContent builds it. Every forwarded Invoke targets this instance.
        /// </summary>
        public  object CoreGame;
        private MethodInfo updateMethod;
        private MethodInfo drawMethod;
        private MethodInfo unloadContentMethod;
        public MethodInfo SensorChangedMethod;
        public MethodInfo LocationChangedMethod;
        public MethodInfo CreateOptionsMenuMethod;
        public MethodInfo OptionsItemSelectedMethod;
        /// <summary>
        /// Set in the constructor so the listeners and the activity can reach the core game without
        /// holding a reference.
        /// </summary>
        public static LauncherGame Instance;
        // 内置存储盘根目录[安卓平板实验]
        const string SdCardRoot = "sdcard";
        // 所有可插拔卡和外置SD盘的根目录
        const string StorageRoot = "storage";
        const string EmulatedStorageRoot = "storage/emulated/0";
        const string AppFolder = "!GameDreamFactory";
        /// <summary>
        /// Tried in this order: the visible folder name first, then the dot-prefixed hidden one.
        /// </summary>
        List<string> appFolders = new List<string>{ AppFolder, ".!GameDreamFactory" };
        const string Separator = "/";
        /// <summary>
        /// Slashes on both sides let it go straight after an app folder name and before a file
        /// name, e.g. "/sdcard/!GameDreamFactory" + "/IXBETRA.Libs/".
        /// </summary>
        const string LibsFolder = Separator + "IXBETRA.Libs" + Separator;
        const string DownloadFolder = "Download";
        /// <summary>
        /// Set only after the libs folder is confirmed. ResolveAssembly reads it.
        /// </summary>
        string libsPath;
        /// <summary>
        /// Set only when no libs folder is found. Draw shows it only while drawMethod is null.
        /// </summary>
        string errorMessage;
        SpriteFont font;
        public LauncherGame()
        {
            // Set before anything else so callbacks arriving during startup can find this
            // instance.
            Instance = this;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // 全屏 / 横竖屏

            graphics.IsFullScreen = true;
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
        }

        /// <summary>
        /// Loads a dependency of the core DLL from libsPath, trying Name.dll and then Name.exe.
        /// Returning null leaves resolution to fail as normal.
        /// </summary>
        private System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            var assemblyName = new AssemblyName(args.Name);
            // 配置项目允许外置DLL
            string dllPath = System.IO.Path.Combine(libsPath, assemblyName.Name + ".dll");
            if (!System.IO.File.Exists(dllPath))
            {
                dllPath = System.IO.Path.Combine(libsPath, assemblyName.Name + ".exe");
            }
            return System.IO.File.Exists(dllPath) ? System.Reflection.Assembly.LoadFile(dllPath) : null;
        }


        protected override void LoadContent()
        {
            try
            {
                spriteBatch = new SpriteBatch(GraphicsDevice);
                font = Content.Load<SpriteFont>("Font");
                string libsFolderPath = null;
                try
                {
                    var directories = System.IO.Directory.GetDirectories(Separator + StorageRoot);
                    foreach (var directory in directories)
                    {
                        // A per-directory guard lets one unreadable mount be skipped without
                        // ending the scan.
                        try
                        {
                            var subDirectories = System.IO.Directory.GetDirectories(directory);
                            foreach (var subDirectory in subDirectories)
                            {
                                foreach (var item in appFolders)
                                {
                                    // Matching with the leading separator requires the whole
                                    // folder name. For example, "/x/.!GameDreamFactory" ends with
                                    // "!GameDreamFactory" but not with "/!GameDreamFactory", so it
                                    // only matches the hidden entry.
                                    if (subDirectory.EndsWith(Separator + item, StringComparison.Ordinal))
                                    {
                                        libsFolderPath = Separator + directory + Separator + item + LibsFolder;
                                        break;
                                    }
                                }
                                // Stops scanning this mount's subdirectories. The outer loop still
                                // visits the remaining mounts.
                                if (libsFolderPath != null) break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }
                }
                catch (Exception) { }


                if (libsFolderPath == null)
                {
                    // Evaluates to "/sdcard/Download/".
                    string downloadPath = Separator + SdCardRoot + Separator + DownloadFolder + Separator;
                    foreach (var item in appFolders)
                    {
                        // For item "!GameDreamFactory" this tries "/sdcard/",
                        // "/storage/emulated/0/", "/sdcard/Download/!GameDreamFactory/" and
                        // "/sdcard/Download/". The first candidate yields
                        // "/sdcard/!GameDreamFactory/IXBETRA.Libs/".
                        string[] candidates = new string[] { Separator + SdCardRoot + Separator, Separator + EmulatedStorageRoot + Separator, downloadPath + item + Separator, downloadPath };
                        for (int i = 0; i < candidates.Length; i++)
                        {
                            libsFolderPath = candidates[i] + item + LibsFolder;
                            if (System.IO.Directory.Exists(libsFolderPath)) break;
                        }
                        // If nothing matched, the inner loop leaves the last candidate in
                        // libsFolderPath, so existence is checked again before stopping.
                        if (System.IO.Directory.Exists(libsFolderPath)) break;
                    }
                }
                // Also covers the scan having produced a path that does not exist.
                if (!System.IO.Directory.Exists(libsFolderPath))
                {
                    const string NotFoundTip = "    [Not Found]";
                    var error = Separator + EmulatedStorageRoot + Separator + AppFolder + LibsFolder + NotFoundTip + System.Environment.NewLine
                        + Separator + SdCardRoot + Separator + AppFolder + LibsFolder + NotFoundTip + System.Environment.NewLine
                        + "/SD" + Separator + AppFolder + LibsFolder + NotFoundTip + System.Environment.NewLine;
                    // The three paths are listed twice: once with the visible folder name and once
                    // with the hidden one, giving six lines.
                    errorMessage = error + error.Replace(AppFolder, ".!GameDreamFactory");
                    return;
                }
                libsPath = libsFolderPath;
                // Registered before loading the core DLL so its dependencies resolve from the same
                // folder. GetTypes can need them too.
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
                var types = System.Reflection.Assembly.LoadFile(libsPath + "GameDreamFactoryAndroidCore.dll").GetTypes();
                Type type = null;
                // The order must match the core constructor: the graphics manager, sprite batch,
                // device, content manager, this game and the activity.
                var parameters = new object[] { graphics, spriteBatch, GraphicsDevice, Content, this, Activity1.Current };
                foreach (var item in types)
                {
                    foreach (var constructor in item.GetConstructors(BindingFlags.Public | BindingFlags.Instance))
                    {
                        var ps = constructor.GetParameters();
                        // A type qualifies when it has a public constructor with six parameters
                        // whose first parameter is of the graphics manager's type. The search
                        // continues over all types, so the last match is the one kept.
                        if (ps.Length == parameters.Length && ps[0].ParameterType == graphics.GetType())
                        {
                            type = item;
                            break;
                        }
                    }
                }
                // If no type matched, type is null and this throws. The catch below then logs the
                // failure.
                CoreGame = Activator.CreateInstance(type
                , BindingFlags.Public | BindingFlags.Instance
                , null, parameters
                , System.Globalization.CultureInfo.CurrentCulture);
                // These are looked up by name. A missing method gives null and its forwarder is
                // then skipped.
                updateMethod = type.GetMethod("Update");
                drawMethod = type.GetMethod("Draw");
                unloadContentMethod = type.GetMethod("UnloadContent");
                SensorChangedMethod = type.GetMethod("OnSensorChanged");
                LocationChangedMethod = type.GetMethod("OnLocationChanged");
                CreateOptionsMenuMethod = type.GetMethod("OnCreateOptionsMenu");
                OptionsItemSelectedMethod = type.GetMethod("OnOptionsItemSelected");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Writes the exception to /sdcard/!GameDreamFactory/log.txt. errorMessage stays
                // null on this path, so Draw shows no text.
                System.IO.Directory.CreateDirectory(Separator + SdCardRoot + Separator + AppFolder);
                System.IO.File.WriteAllText(Separator + SdCardRoot + Separator + AppFolder + "/log.txt", ex.ToString());
            }
        }

        protected override void UnloadContent()
        {
            if (unloadContentMethod != null)
            {
                // Runs only if the core game loaded and has an UnloadContent method.
                unloadContentMethod.Invoke(CoreGame, new object[] { });
            }
        }
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // For Mobile devices, this logic will close the Game when the Back button is pressed
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                // The back button ends the whole game, including the core.
                Exit();
            }
            // Passes the frame's GameTime to the core. Before the core loads, only the base update
            // runs.
            if (updateMethod != null)
            {
                updateMethod.Invoke(CoreGame, new object[] { gameTime });
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Once the core is loaded it does all the drawing, and any error text is not shown.
            if (drawMethod != null)
            {
                drawMethod.Invoke(CoreGame, new object[] { gameTime });
            }
            else if (errorMessage != null)
            {
                GraphicsDevice.Clear(Color.CornflowerBlue);
                spriteBatch.Begin();
                // Draws the not-found paths at (10,10) at three times the font size, so they stay
                // readable on a full-screen tablet.
                spriteBatch.DrawString(font, errorMessage, new Vector2(10), Color.White, 0, Vector2.Zero, 3, SpriteEffects.None, 0);
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }
    }
}
