// Runs the game as the program does, a frame at a time, with the controller the tests script.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ChiseDrive.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GunsLoaded.Tests
{
    /// <summary>
    /// Test harness shared by every test class. It holds a single pad state and a single game clock
    /// for the whole run, which is why the assembly turns off parallel test runs.
    /// </summary>
    static class Run
    {
        /// <summary>
        /// Covers every member kind, so the protected Game.Update and private game fields and
        /// properties can all be reached.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Game.Update is protected. Step calls it through reflection to run a frame without the
        /// window loop.
        /// </summary>
        static readonly MethodInfo update = typeof(Game).GetMethod("Update", Any);
        /// <summary>
        /// The ControlPad.Device delegate set in Start reads this field each time it is called, so
        /// reassigning pad changes what player One sends on the next frame.
        /// </summary>
        static GamePadState pad = new GamePadState();
        /// <summary>
        /// The clock keeps growing across games and is never reset, so each new game starts on a
        /// clock that has already run.
        /// </summary>
        static TimeSpan total;

        /// <summary>
        /// A new game on its own empty storage folder, run until the title menu shows.
        /// </summary>
        public static GunsLoaded Start(string storage = null, string gamertag = null)
        {
            // StorageDevice.FromSetting reads this variable, so it is set before the game is
            // built. A null storage argument gets a fresh empty folder.
            Environment.SetEnvironmentVariable("GUNSLOADED_STORAGE", storage ?? NewFolder());
            // The signed-in list is static. Clearing it keeps one test's sign-in from leaking into
            // the next.
            Field<IList>(Gamer.SignedInGamers, "gamers").Clear();
            // A null gamertag removes the variable, and then no sign-in is requested.
            Environment.SetEnvironmentVariable("GUNSLOADED_GAMERTAG", gamertag);
            if (gamertag != null)
                Guide.ShowSignIn(1, true);
            ControlPad.Device = index => index == PlayerIndex.One ? pad : new GamePadState();
            pad = Pad();
            GunsLoaded game = new GunsLoaded();
            // RunOneFrame runs the first frame, and five stepped frames follow before the game is
            // returned.
            game.RunOneFrame();
            game.Step(5);
            return game;
        }

        public static string NewFolder()
        {
            // A GUID in N form (32 hex digits) gives each call its own folder.
            string folder = Path.Combine(Path.GetTempPath(), "gunsloaded-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Step(this GunsLoaded game, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Each frame is one sixtieth of a second, so 60 frames advance the clock by one
                // second.
                TimeSpan frame = TimeSpan.FromSeconds(1.0 / 60.0);
                total += frame;
                update.Invoke(game, new object[] { new GameTime(total, frame) });
            }
        }

        static GamePadState Pad(Buttons buttons = 0, Vector2 left = default, float leftTrigger = 0f, float rightTrigger = 0f, Vector2 right = default)
        {
            return new GamePadState(new GamePadThumbSticks(left, right), new GamePadTriggers(leftTrigger, rightTrigger), new GamePadButtons(buttons), new GamePadDPad());
        }

        /// <summary>
        /// Pushes a button on pad One for a frame, lets go, and runs a few frames.
        /// </summary>
        public static void Press(this GunsLoaded game, Buttons button)
        {
            // The button is held for one frame and then released for three, so the game sees a
            // single press and a release before the next input.
            pad = Pad(button);
            game.Step(1);
            pad = Pad();
            game.Step(3);
        }

        public static void Push(this GunsLoaded game, Vector2 stick)
        {
            pad = Pad(0, stick);
            game.Step(1);
            pad = Pad();
            game.Step(3);
        }

        /// <summary>
        /// Holds the stick and triggers for the given frames.
        /// </summary>
        public static void Hold(this GunsLoaded game, int frames, Vector2 stick = default, float leftTrigger = 0f, float rightTrigger = 0f, Vector2 warp = default)
        {
            // The warp argument is passed to Pad as the right stick.
            pad = Pad(0, stick, leftTrigger, rightTrigger, warp);
            game.Step(frames);
            // The pad is released afterwards so no input carries over into the next call.
            pad = Pad();
        }

        /// <summary>
        /// Plays as a pilot would: flies toward the given height and holds the guns down, with a
        /// missile every second, until done answers true or the frames run out.
        /// </summary>
        public static void Fly(this GunsLoaded game, int frames, float height, Func<bool> done = null)
        {
            GunsUnits.Fighter ship = game.Ship();
            // Stick Y is the height error divided by 20, plus a weave of half a sine with a period
            // of 80π (about 251) frames, clamped to [-1, 1]. For example, height 60 with the ship
            // at 0 gives 3 at i = 0, which clamps to 1. The right trigger stays at 1, and the left
            // trigger gets 0.5 on frames 0, 60, 120 and so on. done is checked before every frame.
            for (int i = 0; i < frames && (done == null || !done()); i++)
                game.Hold(1, new Vector2(0f, MathHelper.Clamp((height - ship.Position.Y) / 20f + (float)Math.Sin(i / 40.0) * 0.5f, -1f, 1f)), i % 60 == 0 ? 0.5f : 0f, 1f);
        }

        public static object User(this GunsLoaded game) { return Field<object>(game, "user"); }

        public static GunsUnits.Fighter Ship(this GunsLoaded game) { return Field<GunsUnits.Fighter>(game.User(), "ship"); }

        /// <summary>
        /// Title, Play, the first mission, and Ok where the guest screen asks.
        /// </summary>
        public static GunsLoaded StartLoneWolf(string gamertag = "Iceman", string storage = null)
        {
            GunsLoaded game = Start(storage, gamertag);
            game.Press(Microsoft.Xna.Framework.Input.Buttons.A);
            game.Press(Microsoft.Xna.Framework.Input.Buttons.A);
            // Without a gamertag a guest screen appears, and a third A answers Ok.
            if (gamertag == null)
                game.Press(Microsoft.Xna.Framework.Input.Buttons.A);
            return game;
        }

        public static T Field<T>(object owner, string name)
        {
            // A Type owner reads a static member with a null target; any other owner reads an
            // instance member.
            Type type = owner as Type ?? owner.GetType();
            // Walks up the base types because GetField does not return private fields declared on
            // a base class.
            for (; type != null; type = type.BaseType)
            {
                // At each level of the hierarchy, fields are looked up before properties.
                FieldInfo field = type.GetField(name, Any);
                if (field != null)
                    return (T)field.GetValue(owner is Type ? null : owner);
                PropertyInfo property = type.GetProperty(name, Any);
                if (property != null)
                    return (T)property.GetValue(owner is Type ? null : owner);
            }
            throw new MissingMemberException(owner.ToString(), name);
        }

        public static void Set(object owner, string name, object value)
        {
            Type type = owner as Type ?? owner.GetType();
            // Unlike Field, this searches only fields, and only on the owner's own type.
            type.GetField(name, Any).SetValue(owner is Type ? null : owner, value);
        }

        public static UserInterface.GunsMenu Menu(this GunsLoaded game) { return Field<UserInterface.GunsMenu>(game, "CurrentMenu"); }

        public static UserInterface.GunsMenu.Screen Screen(this GunsLoaded game) { return Field<UserInterface.GunsMenu.Screen>(game.Menu(), "current"); }

        /// <summary>
        /// Copies the current menu's Buttons list into a new List of objects.
        /// </summary>
        public static List<object> Buttons(this GunsLoaded game) { return Field<IList>(game.Menu(), "Buttons").Cast<object>().ToList(); }

        public static string[] Labels(this GunsLoaded game) { return game.Buttons().Select(b => Field<ChiseDrive.Graphics.SpriteLabel2D>(b, "Text").Label).ToArray(); }

        public static string[] Texts(this GunsLoaded game)
        {
            return Field<IList>(game.Menu(), "ScreenComponents").OfType<ChiseDrive.Graphics.SpriteLabel2D>().Select(l => l.Label).ToArray();
        }

        public static string Highlighted(this GunsLoaded game)
        {
            // The highlighted button is the one at the menu's selected index, and its label is
            // read from its Text sprite.
            return Field<ChiseDrive.Graphics.SpriteLabel2D>(game.Buttons()[Field<int>(game.Menu(), "selected")], "Text").Label;
        }
    }
}
