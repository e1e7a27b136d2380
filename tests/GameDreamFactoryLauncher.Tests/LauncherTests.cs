/*
 * Runs the launcher's game and activity against real folders under /sdcard and /storage. Each test
 * makes a game with Start, which keeps it referenced and runs one frame. Most tests first create
 * an app folder through Folder, whose libs folder holds a copy of the core assembly. The tests
 * check which paths are tried, what the core is handed, the error screen and the log when loading
 * fails, and whether sensor readings, location fixes and menu calls reach the core or are answered
 * without one. LauncherGame.Instance is shared static state, so each folder's cleanup works on
 * whichever game was made last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Hardware;
using Android.Locations;
using Android.Views;
using Microsoft.Xna.Framework;
using Xunit;

namespace GameDreamFactoryLauncher.Tests
{
    /// <summary>An app folder with its libs folder, removed afterwards with the launcher's resolver.</summary>
    sealed class Folder : IDisposable
    {
        /// <summary>
        /// The path Dispose deletes: the app folder alone if its top-level folder already existed,
        /// otherwise that whole top-level folder, so the test leaves behind no folder it created.
        /// </summary>
        readonly string removed;

        /// <param name="path">the app folder: .NET keeps an assembly by the path it was loaded from, so each test takes its own</param>
        public Folder(string path, bool core = true)
        {
            // The root is read before CreateDirectory runs. For "/storage/card/.!GameDreamFactory"
            // the root is "/storage": if it already existed, only the app folder is removed later;
            // if not, "/storage" itself is.
            var root = "/" + path.Split('/')[1];
            removed = Directory.Exists(root) ? path : root;
            Directory.CreateDirectory(path + "/IXBETRA.Libs");
            // With core false the libs folder stays empty, which makes the launcher's load fail.
            if (core) File.Copy(Path.Combine(AppContext.BaseDirectory, "core/GameDreamFactoryAndroidCore.dll"), path + "/IXBETRA.Libs/GameDreamFactoryAndroidCore.dll");
        }

        public void Dispose()
        {
            // Builds a delegate to the current game's ResolveAssembly. Delegates with the same
            // target and method compare equal, so this removes that game's handler if it was
            // subscribed; removing one that is not there does nothing.
            AppDomain.CurrentDomain.AssemblyResolve -= (ResolveEventHandler)Delegate.CreateDelegate(typeof(ResolveEventHandler), LauncherGame.Instance, "ResolveAssembly");
            Directory.Delete(removed, true);
        }
    }

    public class LauncherTests
    {
        // A finalized game crashes the next one: every game stays referenced.
        static readonly List<Game> games = new List<Game>();

        static LauncherGame Start()
        {
            var game = new LauncherGame();
            games.Add(game);
            // MonoGame's RunOneFrame initializes the game and then runs one update and draw, so
            // any core has been loaded and drawn once before the test looks at it.
            game.RunOneFrame();
            return game;
        }

        [Fact]
        public async Task TheActivityCreatesAndRunsTheGameUntilItIsEnded()
        {
            var before = LauncherGame.Instance;
            var activity = new Activity1();
            // Polls every 10 ms until PerformCreate has made a new game, comparing against the
            // earlier instance so a game from a previous test is not taken, then exits that game
            // so the run can end.
            var ender = Task.Run(() =>
            {
                while (LauncherGame.Instance == before) Thread.Sleep(10);
                LauncherGame.Instance.Exit();
            });
            activity.PerformCreate(null);
            await ender;
            // Kept referenced like the games from Start, since this one was not made there.
            games.Add(LauncherGame.Instance);
            Assert.Same(activity, Activity1.Current);
            Assert.NotNull(LauncherGame.Instance.GraphicsDevice);
        }

        [Fact]
        public void WithNoLibsFolderTheScreenListsThePathsTried()
        {
            var game = Start();
            // Reads the whole back buffer. The last pixel, bottom right, still has the
            // CornflowerBlue clear colour, and any white pixel shows that text was drawn.
            var pixels = new Color[game.GraphicsDevice.PresentationParameters.BackBufferWidth * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
            game.GraphicsDevice.GetBackBufferData(pixels);
            Assert.Equal(Color.CornflowerBlue, pixels[pixels.Length - 1]);
            Assert.Contains(Color.White, pixels);
            // errorMessage is private, so it is read by reflection; each path tried is listed with
            // "[Not Found]" when its libs folder is absent.
            var message = (string)typeof(LauncherGame).GetField("errorMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            Assert.Contains("/sdcard/!GameDreamFactory/IXBETRA.Libs/    [Not Found]", message);
            Assert.Contains("/storage/emulated/0/.!GameDreamFactory/IXBETRA.Libs/    [Not Found]", message);
        }

        [Theory]
        [InlineData("/sdcard/!GameDreamFactory")]
        [InlineData("/storage/card/.!GameDreamFactory")]
        public void TheCoreIsFoundAndCreatedWithTheLaunchersOwnParts(string place)
        {
            // Set first, so the activity the core receives can be compared with a known one.
            Activity1.Current = new Activity1();
            using (new Folder(place))
            {
                var game = Start();
                // dynamic reaches the core's members without the test naming its type.
                dynamic core = game.CoreGame;
                // Graphics must be the manager the game registered as its IGraphicsDeviceManager
                // service.
                Assert.Same(game.Services.GetService(typeof(IGraphicsDeviceManager)), core.Graphics);
                Assert.Same(game.GraphicsDevice, core.GraphicsDevice);
                Assert.Same(game.Content, core.Content);
                Assert.Same(game, core.Game);
                Assert.Same(Activity1.Current, core.Activity);
            }
        }

        [Fact]
        public void AnAssemblyAskedForByNameIsHandedOutOfTheLibsFolder()
        {
            using (new Folder("/storage/resolve/!GameDreamFactory"))
            {
                var game = Start();
                // Only the name is given, so a match shows that the launcher's ResolveAssembly
                // handler answers with the assembly it loaded from the libs folder.
                Assert.Same(game.CoreGame.GetType().Assembly, Assembly.Load("GameDreamFactoryAndroidCore"));
            }
        }

        [Fact]
        public void TheGameLoopReachesTheCore()
        {
            using (new Folder("/storage/loop/!GameDreamFactory"))
            {
                var game = Start();
                dynamic core = game.CoreGame;
                Assert.NotNull(core.Time);
                Assert.Equal(1, core.Frames);
                // Exit comes first, so Run ends the game rather than looping, and the launcher's
                // unloading reaches the core.
                game.Exit();
                game.Run();
                Assert.True(core.Unloaded);
            }
        }

        [Theory]
        [InlineData("/sdcard/!GameDreamFactory")]
        [InlineData("/storage/log/.!GameDreamFactory")]
        public void ALoadFailureIsLoggedInTheSdcardAppFolder(string place)
        {
            // Chosen before Folder creates anything. If /sdcard already existed, only the app
            // folder holding log.txt is deleted afterwards; otherwise /sdcard itself is.
            var sdcard = Directory.Exists("/sdcard") ? "/sdcard/!GameDreamFactory" : "/sdcard";
            using (new Folder(place, false))
            {
                // The empty libs folder leaves CoreGame null. The log goes to the /sdcard app
                // folder even when the place tried is under /storage.
                Assert.Null(Start().CoreGame);
                Assert.Contains("FileNotFoundException", File.ReadAllText("/sdcard/!GameDreamFactory/log.txt"));
            }
            if (Directory.Exists(sdcard)) Directory.Delete(sdcard, true);
        }

        [Fact]
        public void ASensorReadingReachesTheCore()
        {
            using (new Folder("/storage/sensor/!GameDreamFactory"))
            {
                var activity = new Activity1();
                var game = Start();
                // RegisterListener on the activity adds a listener to the activity's own
                // SensorManager, and the test then hands that single listener a reading.
                activity.RegisterListener(new Sensor(), SensorDelay.Game);
                var values = new float[] { 1, 2, 3 };
                ((SensorManager)activity.GetSystemService("sensor")).Listeners.Single().OnSensorChanged(new SensorEvent { Values = values });
                // The same array arrives, not a copy.
                Assert.Same(values, ((dynamic)game.CoreGame).SensorValues);
            }
        }

        [Fact]
        public void ALocationFixReachesTheCore()
        {
            using (new Folder("/storage/location/!GameDreamFactory"))
            {
                var activity = new Activity1();
                var game = Start();
                activity.RequestLocationUpdates("gps", 1000, 5);
                var fix = new Location { Latitude = 31.2, Longitude = 121.5 };
                ((LocationManager)activity.GetSystemService("location")).Listeners.Single().OnLocationChanged(fix);
                Assert.Same(fix, ((dynamic)game.CoreGame).Location);
            }
        }

        [Fact]
        public void TheOptionsMenuGetsTheCoresItemsAndAChoiceReachesIt()
        {
            using (new Folder("/storage/menu/!GameDreamFactory"))
            {
                var activity = new Activity1();
                var game = Start();
                var menu = new Menu();
                // The core adds item ids 1 and 2 in that order, so Items[1] is the second one.
                activity.OnCreateOptionsMenu(menu);
                Assert.NotEmpty(menu.Items);
                activity.OnOptionsItemSelected(menu.Items[1]);
                Assert.Same(menu.Items[1], ((dynamic)game.CoreGame).MenuItem);
            }
        }

        [Fact]
        public void WithNoCoreReadingsFixesAndMenusDoNothing()
        {
            // No folder is created, so this game has no core; the activity must still register
            // listeners and answer menu calls.
            Start();
            var activity = new Activity1();
            activity.RegisterListener(new Sensor(), SensorDelay.Game);
            activity.RequestLocationUpdates("gps", 1000, 5);
            ((SensorManager)activity.GetSystemService("sensor")).Listeners.Single().OnSensorChanged(new SensorEvent { Values = new float[] { 1 } });
            ((LocationManager)activity.GetSystemService("location")).Listeners.Single().OnLocationChanged(new Location());
            var menu = new Menu();
            // Without a core, no items are added, creating the menu still returns true, and a
            // selection returns false.
            Assert.True(activity.OnCreateOptionsMenu(menu));
            Assert.Empty(menu.Items);
            Assert.False(activity.OnOptionsItemSelected(new MenuItem()));
        }
    }
}
