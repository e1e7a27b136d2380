using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Xunit;

namespace GameDreamFactoryLauncher.Tests
{
    public class LauncherTests
    {
        // A finalized game crashes the next one: every game stays referenced.
        static readonly List<Game> games = new List<Game>();

        static LauncherGame Start()
        {
            var game = new LauncherGame();
            games.Add(game);
            game.RunOneFrame();
            return game;
        }

        [Fact]
        public async Task TheActivityCreatesAndRunsTheGameUntilItIsEnded()
        {
            var before = LauncherGame.Instance;
            var activity = new Activity1();
            var ender = Task.Run(() =>
            {
                while (LauncherGame.Instance == before) Thread.Sleep(10);
                LauncherGame.Instance.Exit();
            });
            activity.PerformCreate(null);
            await ender;
            games.Add(LauncherGame.Instance);
            Assert.Same(activity, Activity1.Current);
            Assert.NotNull(LauncherGame.Instance.GraphicsDevice);
        }

        [Fact]
        public void WithNoLibsFolderTheScreenListsThePathsTried()
        {
            var game = Start();
            var pixels = new Color[game.GraphicsDevice.PresentationParameters.BackBufferWidth * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
            game.GraphicsDevice.GetBackBufferData(pixels);
            Assert.Equal(Color.CornflowerBlue, pixels[pixels.Length - 1]);
            Assert.Contains(Color.White, pixels);
            var message = (string)typeof(LauncherGame).GetField("errorMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            Assert.Contains("/sdcard/!GameDreamFactory/IXBETRA.Libs/    [Not Found]", message);
            Assert.Contains("/storage/emulated/0/.!GameDreamFactory/IXBETRA.Libs/    [Not Found]", message);
        }
    }
}
