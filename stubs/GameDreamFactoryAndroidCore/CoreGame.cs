// Stand-in for the core game GameDreamFactoryAndroidCore.dll, another product that cannot be had:
// it keeps what the launcher hands it and shows it on screen, with one console line a call.
using System;
using System.Collections.Generic;
using Android.Hardware;
using Android.Locations;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameDreamFactoryAndroidCore
{
    public class CoreGame
    {
        public readonly GraphicsDeviceManager Graphics;
        public readonly SpriteBatch SpriteBatch;
        public readonly GraphicsDevice GraphicsDevice;
        public readonly ContentManager Content;
        public readonly Game Game;
        public readonly AndroidGameActivity Activity;
        public GameTime Time;
        public int Frames;
        public bool Unloaded;
        public IList<float> SensorValues;
        public Location Location;
        public IMenuItem MenuItem;
        readonly SpriteFont font;

        public CoreGame(GraphicsDeviceManager graphics, SpriteBatch spriteBatch, GraphicsDevice graphicsDevice, ContentManager content, Game game, AndroidGameActivity activity)
        {
            Graphics = graphics;
            SpriteBatch = spriteBatch;
            GraphicsDevice = graphicsDevice;
            Content = content;
            Game = game;
            Activity = activity;
            font = content.Load<SpriteFont>("Font");
            Console.WriteLine("Core: created");
        }

        public void Update(GameTime gameTime)
        {
            Time = gameTime;
            Console.WriteLine("Core: Update " + gameTime.TotalGameTime);
        }

        public void Draw(GameTime gameTime)
        {
            Frames++;
            Console.WriteLine("Core: Draw " + Frames);
            GraphicsDevice.Clear(Color.Black);
            SpriteBatch.Begin();
            SpriteBatch.DrawString(font, "Frame " + Frames
                + "\nSensor " + (SensorValues == null ? "-" : string.Join(", ", SensorValues))
                + "\nLocation " + (Location == null ? "-" : Location.Latitude + ", " + Location.Longitude)
                + "\nMenu " + (MenuItem == null ? "-" : MenuItem.ItemId.ToString()), new Vector2(10), Color.White, 0, Vector2.Zero, 2, SpriteEffects.None, 0);
            SpriteBatch.End();
        }

        public void UnloadContent()
        {
            Unloaded = true;
            Console.WriteLine("Core: UnloadContent");
        }

        public void OnSensorChanged(SensorEvent sensorEvent)
        {
            SensorValues = sensorEvent.Values;
            Console.WriteLine("Core: OnSensorChanged " + string.Join(", ", SensorValues));
        }

        public void OnLocationChanged(Location location)
        {
            Location = location;
            Console.WriteLine("Core: OnLocationChanged " + location.Latitude + ", " + location.Longitude);
        }

        public void OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, 1, 0, "Start");
            menu.Add(0, 2, 1, "Quit");
            Console.WriteLine("Core: OnCreateOptionsMenu");
        }

        public void OnOptionsItemSelected(IMenuItem item)
        {
            MenuItem = item;
            Console.WriteLine("Core: OnOptionsItemSelected " + item.ItemId);
        }
    }
}
