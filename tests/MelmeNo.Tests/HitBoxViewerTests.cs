/*
 * Tests of MelmeNo.HitBoxViewer against the SSFIV stand-in, through its Present hook as the game
 * calls it. Each test does the host's part: serves a HitBoxViewerInterface over IPC, injects the
 * library through the EasyHook stand-in and calls the installed hook once per frame; what the
 * frame draws comes back through the SlimDX stand-in's Drawing.Drawn. Dispose clears Active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;
using EasyHook;
using MelmeNo.Common.Utilities;
using MelmeNo.HitBoxViewer.Models;
using MelmeNo.Injector.Remotes;
using SlimDX.Direct3D9;
using Xunit;
using M = MelmeNo.HitBoxViewer.Models.BaseProcessorModel;

namespace MelmeNo.Tests
{
    [Collection("Game")]
    public class HitBoxViewerTests : IDisposable
    {
        /// <summary>
        /// Offset from BaseAddress of the pointer root followed to each player: slot 0x8 reaches
        /// player 1 and 0xC player 2.
        /// </summary>
        private const int Stats = 0x6A0E8C;

        /// <summary>
        /// The box lists, in the order their kinds are drawn: root past Stats, list offset, colour.
        /// </summary>
        private static readonly (int Root, int List, Color Color)[] Lists =
        {
            (0, 0x130, M.ProximityBoxColor), (0x1C, 0x90, M.ProjectileProximityBoxColor), (0, 0x138, M.ThrowHitBoxColor),
            (0x1C, 0x9C, M.ProjectileBoxColor), (0x1C, 0x94, M.MiscellaneousBoxColor), (0, 0x134, M.HitBoxColor)
        };

        private readonly SF4Memory _game;
        private readonly int _stats;
        private readonly HitBoxViewerInterface _viewer;
        private readonly Device _device;
        /// <summary>
        /// Address of the device's Present method, the function the injected library hooks; every
        /// LocalHook lookup uses it.
        /// </summary>
        private readonly IntPtr _present;
        private readonly List<Drawing.Draw> _draws = new List<Drawing.Draw>();

        public HitBoxViewerTests(GameFixture game)
        {
            _game = game.Memory;
            _stats = _game.BaseAddress + Stats;
            // Sets the frame counter to 1000, past the threshold that
            // BelowFrameTenOnlyTheLogoIsDrawn drops under; it is rewritten per test because that
            // test leaves it at 0.
            _game.Write(_game.BaseAddress + 0x6A0EB0, new[] { 0x28 }, 1000);

            string channel = null;
            // With channel null the server picks a name and returns it through ref; the client
            // connects to the same singleton, so properties set on _viewer reach the interface
            // whose channel is passed to Inject.
            RemoteHooking.IpcCreateServer<HitBoxViewerInterface>(ref channel, WellKnownObjectMode.Singleton);
            _viewer = RemoteHooking.IpcConnectClient<HitBoxViewerInterface>(channel);
            // The 1280 by 720 back buffer is what the debug test measures text positions against.
            _device = new Device(new Direct3D(), 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing,
                new PresentParameters { BackBufferWidth = 1280, BackBufferHeight = 720 });
            // Reads the vtable pointer, then the 4-byte entry at 0x44, index 17, which is Present
            // in the Direct3D 9 device vtable; 4-byte reads assume 32-bit pointers.
            _present = (IntPtr)Marshal.ReadInt32((IntPtr)Marshal.ReadInt32(_device.ComPointer) + 0x44);

            var library = typeof(M).Assembly.Location;
            // The same library path fills both the 32-bit and 64-bit slots, and the channel name
            // is passed as the library's argument.
            RemoteHooking.Inject(Process.GetProcessesByName("SSFIV")[0].Id, library, library, channel);
            // Waits up to ten seconds for both signs that the library runs: a hook on Present and
            // Active true.
            Assert.True(SpinWait.SpinUntil(() => LocalHook.GetInstalled(_present) != null && _viewer.Active, 10000));
            // Unsubscribing in Dispose with another method-group delegate works because delegates
            // compare by target and method.
            Drawing.Drawn += _draws.Add;
        }

        public void Dispose()
        {
            Drawing.Drawn -= _draws.Add;
            // Clearing Active is what makes the library remove its hook; the wait is not asserted.
            _viewer.Active = false;
            SpinWait.SpinUntil(() => LocalHook.GetInstalled(_present) == null, 5000);
        }

        /// <summary>
        /// One Present of the game's device; returns what it drew.
        /// </summary>
        private List<Drawing.Draw> Frame(IntPtr sourceRect = default(IntPtr))
        {
            _draws.Clear();
            // Calls Present through the hook as the game would: device, source rectangle,
            // destination, window override, dirty region.
            LocalHook.GetInstalled(_present).Call(_device.ComPointer, sourceRect, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // A copy, since _draws is cleared by the next Frame.
            return _draws.ToList();
        }

        private void Enable(bool hurt = false, bool strike = false, bool projectile = false, bool throws = false, bool proximity = false,
            bool push = false, bool debug = false, bool charge = false, bool position = false)
        {
            // All nine flags are set each call, so any flag not passed is switched off; Enable()
            // turns every kind off.
            _viewer.HurtBoxes = hurt;
            _viewer.StrikeBoxes = strike;
            _viewer.ProjectileBoxes = projectile;
            _viewer.ThrowBoxes = throws;
            _viewer.ProximityBoxes = proximity;
            _viewer.PushBoxes = push;
            _viewer.DebugData = debug;
            _viewer.ChargeIndicators = charge;
            _viewer.PositionBoxes = position;
        }

        /// <summary>
        /// Box n's corners as the game keeps them: (n,0), (n,1), (n+1,1), (n+1,0), 16 bytes apart.
        /// </summary>
        private static void Corners(byte[] bytes, int start, float n)
        {
            var xy = new[] { n, 0, n, 1, n + 1, 1, n + 1, 0 };
            // Vertex i/2 starts 16 bytes after the previous one and its y sits 4 bytes after its
            // x; for n 1 at start 80 the x values 1, 1, 2, 2 land at 80, 96, 112, 128.
            for (var i = 0; i < 8; i++)
                BitConverter.GetBytes(xy[i]).CopyTo(bytes, start + i / 2 * 16 + i % 2 * 4);
        }

        private static string Box(bool fill, Color color, params float[] xy)
        {
            // Coordinates keep at most three decimals, so float results such as -1 - 0.05 still
            // match "-1.05".
            return $"{(fill ? "fill" : "line")} {color.ToArgb():X8} " + string.Join(" ", xy.Select(v => v.ToString("0.###")));
        }

        private static string Box(bool fill, Color color, float n) => Box(fill, color, n, 0, n, 1, n + 1, 1, n + 1, 0);

        /// <summary>
        /// The drawn boxes: a four-vertex fan is a filled box, four line draws an outlined one.
        /// </summary>
        private static List<string> Boxes(List<Drawing.Draw> draws)
        {
            var boxes = new List<string>();
            var shapes = draws.Where(d => d.Vertices != null).ToList();
            for (var i = 0; i < shapes.Count; i++)
            {
                var fill = shapes[i].Primitive == PrimitiveType.TriangleFan;
                // Fans with other vertex counts, such as the three-vertex charge triangles, are
                // not boxes.
                if (fill && shapes[i].Vertices.Length != 4)
                    continue;
                // An outlined box is four consecutive line draws, each giving one corner from its
                // first vertex.
                var corners = fill ? shapes[i].Vertices : shapes.Skip(i).Take(4).Select(d => d.Vertices[0]).ToArray();
                i += fill ? 0 : 3;
                // For an outline i has moved to the fourth line draw, so the colour is that draw's
                // and the loop resumes after it.
                boxes.Add(Box(fill, shapes[i].Colors[0], corners.SelectMany(v => new[] { v.X, v.Y }).ToArray()));
            }
            return boxes;
        }

        /// <summary>
        /// Guile (player 1) and Ryu at x -1 and 1; player 1's waist push box is box 1 and head hurt box
        /// box 2; each list holds a box on hit per player (kind k: 10 + 2k, +1 for player 2), but
        /// player 2's strike box is not on hit.
        /// </summary>
        private void Scene()
        {
            // Character ids: 6 for player 1 and 0 for player 2, which SF4MemoryTests names Guile
            // and Ryu.
            _game.Write(_game.BaseAddress + 0x6A03B8, 6);
            _game.Write(_game.BaseAddress + 0x6A0670, 0);
            for (var player = 0; player < 2; player++)
            {
                var slot = player == 0 ? 0x8 : 0xC;
                // Player 1 at x -1 and player 2 at x 1, both at y 0: this centres the position
                // boxes and makes the distance 2.
                _game.Write(_stats, new[] { slot, 0x70 }, player == 0 ? -1f : 1f);
                _game.Write(_stats, new[] { slot, 0x74 }, 0f);
                // Player 2's block stays zero, so all its push and hurt boxes are drawn at the
                // origin.
                var hurt = new byte[4460];
                if (player == 0)
                {
                    // Offset 80 becomes the first of four push boxes and offset 1840 the fourth of
                    // twenty hurt boxes, where the expected list puts them.
                    Corners(hurt, 80, 1);
                    Corners(hurt, 1840, 2);
                }
                _game.Write(_stats, new[] { slot, 0x2190 }, hurt);
                _game.Write(_stats, new[] { slot, 0x13C, 0x20 }, 0L);
                for (var kind = 0; kind < Lists.Length; kind++)
                {
                    // Each list's record sits at 0x100 past the list; kind k holds box 10 + 2k +
                    // player, e.g. 10 and 11 for kind 0, 20 and 21 for kind 5.
                    var path = new[] { slot, Lists[kind].List, 0x100 };
                    var record = new byte[0xB0];
                    Corners(record, 0, 10 + 2 * kind + player);
                    // 2 marks the record on hit; player 2's strike record gets 0 and is expected
                    // at the origin rather than as box 21.
                    record[0xAC] = (byte)(kind == 5 && player == 1 ? 0 : 2);
                    _game.Write(_stats + Lists[kind].Root, path, record);
                    // Stores the record's resolved address as an 8-byte value at 0x20 of the list,
                    // the head through which the record is reached.
                    _game.Write(_stats + Lists[kind].Root, new[] { slot, Lists[kind].List, 0x20 }, (long)_game.CalculatePointer(_stats + Lists[kind].Root, path));
                }
            }
        }

        [Fact]
        public void EnabledKindsDrawEachPlayersBoxesFromGameMemoryInPriorityOrder()
        {
            Scene();
            Enable(true, true, true, true, true, true, position: true);

            var draws = Frame();

            var origin = new float[8];
            var expected = new List<string>();
            // Push boxes come first, four filled per player, then twenty outlined hurt boxes per
            // player; only player 1's written boxes leave the origin.
            foreach (var (count, fill, color, written, at) in new[] { (4, true, M.PushBoxColor, 1, 0), (20, false, M.HurtBoxColor, 2, 3) })
                for (var player = 0; player < 2; player++)
                    expected.AddRange(Enumerable.Range(0, count).Select(i => player == 0 && i == at ? Box(fill, color, written) : Box(fill, color, origin)));
            // Then each list in Lists order, player 1's box before player 2's.
            for (var kind = 0; kind < Lists.Length; kind++)
                expected.AddRange(new[] { Box(true, Lists[kind].Color, 10 + 2 * kind), kind == 5 ? Box(true, M.HitBoxColor, origin) : Box(true, Lists[kind].Color, 11 + 2 * kind) });
            // Last, an outlined 0.1-wide square centred on each player's x.
            foreach (var x in new[] { -1f, 1f })
                expected.Add(Box(false, M.PositionBoxColor, x - 0.05f, -0.05f, x - 0.05f, 0.05f, x + 0.05f, 0.05f, x + 0.05f, -0.05f));
            Assert.Equal("Sprite.Draw", draws[0].Call);
            Assert.Equal(expected, Boxes(draws));
        }

        [Fact]
        public void DisabledKindsDrawNothing()
        {
            Scene();

            // Only throw boxes.
            Enable(throws: true);
            // Lists kind 2 is the throw list, so boxes 14 and 15.
            Assert.Equal(new[] { Box(true, M.ThrowHitBoxColor, 14), Box(true, M.ThrowHitBoxColor, 15) }, Boxes(Frame()));

            // The hurt model without its hurt flag adds push boxes only.
            Enable(push: true);
            var push = Boxes(Frame());
            // Four push boxes per player.
            Assert.Equal(8, push.Count);
            Assert.All(push, b => Assert.StartsWith($"fill {M.PushBoxColor.ToArgb():X8}", b));

            // With no box kind, the statistics are skipped too: only the logo.
            Enable(debug: true);
            Assert.Equal(new[] { "Sprite.Draw" }, Frame().Select(d => d.Call));
        }

        [Fact]
        public void ChargeIndicatorsDrawForAChargeCharacterOnly()
        {
            Scene();
            _game.SetCamTargetX(0.5f);
            _game.SetCamTargetY(1f);
            foreach (var slot in new[] { 0x8, 0xC })
            {
                // Both players get 40 at 0 and 20 at 16, player 2 also 30 at 32; Guile's layout
                // reads 0, 16 and 32, so player 1 has two nonzero charges, and Ryu has no layout,
                // so nothing draws for player 2.
                var charge = new byte[80];
                BitConverter.GetBytes((ushort)40).CopyTo(charge, 0);
                BitConverter.GetBytes((ushort)20).CopyTo(charge, 16);
                BitConverter.GetBytes((ushort)(slot == 0x8 ? 0 : 30)).CopyTo(charge, 32);
                // This root is Stats + 0x20, and the block starts 4 bytes past 0x1594.
                _game.Write(_stats + 0x20, new[] { slot, 0x1594, 4 }, charge);
            }
            Enable(charge: true);

            // Guile's two charges, left of the target; Ryu has none.
            var triangles = Frame().Where(d => d.Primitive == PrimitiveType.TriangleFan && d.Vertices.Length == 3).ToList();
            Assert.Equal(2, triangles.Count);
            Assert.All(triangles, t => Assert.True(t.Vertices.All(v => v.X < 0.5f) && t.Colors[0].ToArgb() == M.ChargeIndicatorColor.ToArgb()));
            var heights = triangles.Select(t => t.Vertices.Max(v => v.Y) - t.Vertices.Min(v => v.Y)).OrderBy(h => h).ToList();
            // Heights follow the charge: 40 over 20 gives 2, to three decimals.
            Assert.Equal(2, heights[1] / heights[0], 3);
        }

        [Fact]
        public void DebugDataDrawsBothPlayersStatisticsAndCounters()
        {
            Scene();
            for (var player = 0; player < 2; player++)
            {
                var slot = player == 0 ? 0x8 : 0xC;
                // Raw health is in units of 65536, shown as 1000 and 850.
                _game.Write(_stats, new[] { slot, 0x6C30 }, (player == 0 ? 1000 : 850) * 65536);
                // ADV is the other player's value minus one's own: 8 - 5 = 3 for player 1, 5 - 8 =
                // -3 for player 2.
                _game.Write(_stats, new[] { slot, 0x2190 + 0x4CEA }, player == 0 ? 5 : 8);
            }
            _game.Write(_game.BaseAddress + 0x6A0E90, new[] { 0x130 }, 3);
            Enable(debug: true, position: true);

            // Two strings drawn at the same point would make ToDictionary throw.
            var texts = Frame().Where(d => d.Call == "DrawString").ToDictionary(d => d.Position, d => d.Text);

            // Font size 720 / 48 = 15: the blocks start at y 480, player 2's 13 font sizes from the right.
            Assert.Contains("-Guile's STATS-", texts[new Point(15, 480)]);
            Assert.Contains("HP    : 1000", texts[new Point(15, 480)]);
            Assert.Contains("ADV   : 3", texts[new Point(15, 480)]);
            Assert.Contains("-Ryu's STATS-", texts[new Point(1085, 480)]);
            Assert.Contains("HP    : 850", texts[new Point(1085, 480)]);
            Assert.Contains("ADV   : -3", texts[new Point(1085, 480)]);
            Assert.Equal("Combo Counter: 3", texts[new Point(576, 30)]);
            // Distance 2 is the gap between x -1 and x 1; the frame counter was set to 1000 in the
            // constructor and only rises.
            Assert.Equal("Distance: 2", texts[new Point(512, 648)]);
            Assert.True(uint.Parse(texts[new Point(512, 684)].Replace("Frame Counter: ", "")) >= 1000);
        }

        [Fact]
        public void SpeedFollowsTheUserAndScalesBackTheGamesChanges()
        {
            Enable();
            // Speed is kept in units of 65536: 0.5 gives 32768, 0.75 gives 49152.
            _viewer.Speed = 0.5;
            Frame();
            Assert.Equal(32768, _game.GetSpeed());

            // The game's own write of full speed is brought back to the user's half on the next
            // frame.
            _game.SetSpeed(65536);
            Frame();
            Assert.Equal(32768, _game.GetSpeed());

            _viewer.Speed = 0.75;
            Frame();
            Assert.Equal(49152, _game.GetSpeed());
        }

        [Fact]
        public void BelowFrameTenOnlyTheLogoIsDrawn()
        {
            Enable();
            Frame();
            Scene();
            Enable(true, true, true, true, true, true, true, true, true);
            _viewer.Speed = 0.5;
            _game.SetSpeed(12345);
            // Frame counter 0 is below ten, so the frame draws only the logo and leaves the game's
            // speed 12345 despite Speed 0.5.
            _game.Write(_game.BaseAddress + 0x6A0EB0, new[] { 0x28 }, 0);

            var draws = Frame();

            Assert.Equal(new[] { "Sprite.Draw" }, draws.Select(d => d.Call));
            Assert.StartsWith("MelmeNo.png", draws[0].Text);
            Assert.Equal(12345, _game.GetSpeed());
        }

        [Fact]
        public void ASourceRectangleWithNoDestinationIsPresented()
        {
            // A 16-byte RECT of left 0, top 0, right 640, bottom 360; the destination pointer
            // stays null.
            var source = Marshal.AllocHGlobal(16);
            Marshal.Copy(new[] { 0, 0, 640, 360 }, 0, source, 4);
            // Presents without reading the missing destination.
            Frame(source);
            // The test passes when Frame returns without throwing.
            Marshal.FreeHGlobal(source);
        }

        [Fact]
        public void ClearingActiveEndsRun()
        {
            _viewer.Active = false;
            // Dispose then finds the hook already gone.
            Assert.True(SpinWait.SpinUntil(() => LocalHook.GetInstalled(_present) == null, 3000));
        }
    }
}
