/*
 * SF4Memory against the running game stand-in: values are written into the game's memory as the
 * game would, then read back through SF4Memory; writes and code patches are read back raw.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelmeNo.Common.Utilities;
using MelmeNo.Common.Utilities.MemoryEditor;
using Xunit;

namespace MelmeNo.Tests
{
    [Collection("Game")]
    public class SF4MemoryTests
    {
        /// <summary>
        /// Offsets from BaseAddress of the player root, the camera root, the game mode and the
        /// lobby count.
        /// </summary>
        private const int Stats = 0x6A0E8C, Camera = 0x6A0E9C, GameMode = 0x648E9C, LobbyCount = 0x6A5B0C;
        /// <summary>
        /// Lobby ids in these tests are this value plus a small number.
        /// </summary>
        private const long Steam = 76561190000000000;
        private readonly SF4Memory m;

        public SF4MemoryTests(GameFixture game)
        {
            m = game.Memory;
        }

        private int B => m.BaseAddress;

        /// <summary>
        /// Player 1 maps to slot 0x8; any other number maps to 0xC.
        /// </summary>
        private static int Slot(int player) => player == 1 ? 0x8 : 0xC;

        [Fact]
        public void AttachesToTheGameOnlyWhenItRuns()
        {
            var memory = new SF4Memory();
            Assert.True(memory.OpenSF4Process());
            // A fresh SF4Memory finds the same base address; OpenProcess returns false when no
            // process has the name.
            Assert.Equal(0x400000 + 0x6f40, memory.BaseAddress);
            Assert.False(new MemoryReader().OpenProcess("NoSuchGameProcess"));
        }

        [Fact]
        public void AllPlayerInfoGivesBothPlayersAndTheSystemRow()
        {
            for (int p = 1; p <= 2; p++)
            {
                // Raw values chosen so each row shows 100, 10, 20, 30 times the player: health and
                // stun divide by 65536, 0x6C38 by 655360 and 0x6C4C by 262144.
                m.Write(B + Stats, new[] { Slot(p), 0x6C30 }, 100 * p * 65536);
                m.Write(B + Stats, new[] { Slot(p), 0x6C64 }, 10 * p * 65536);
                m.Write(B + Stats, new[] { Slot(p), 0x6C38 }, 20 * p * 655360);
                m.Write(B + Stats, new[] { Slot(p), 0x6C4C }, 30 * p * 262144);
                m.Write(B + Stats, new[] { Slot(p), 0x70 }, 1.25f * p);
                m.Write(B + Stats, new[] { Slot(p), 0x74 }, -0.5f * p);
                m.Write(B + Stats, new[] { Slot(p), 0xB0, 0x18 }, 7000 + p);
                m.Write(B + Stats, new[] { Slot(p), 0xB0, 0x1E }, new byte[] { (byte)(40 + p), 0 });
                // Here the 0x4CEA offset is added to the resolved address rather than put in the
                // path.
                m.Write(m.CalculatePointer(B + Stats, new[] { Slot(p), 0x2190 }) + 0x4CEA, new byte[] { (byte)(50 + p), 0 });
            }
            // Character 0 gives "Ryu" for player 1 and 34 gives "Juri" for player 2.
            m.Write(B + 0x6A03B8, 0);
            m.Write(B + 0x6A0670, 34);
            m.Write(B + 0x6A0E90, new[] { 0x130 }, 12);

            var rows = m.GetAllPlayerInfo();

            // Positions are formatted with three decimals; the other values are shown as integers.
            Assert.Equal(new[] { "100", "10", "20", "30", 1.25f.ToString("F3"), (-0.5f).ToString("F3"), "7001", "41", "51", "Ryu" }, rows[0]);
            Assert.Equal(new[] { "200", "20", "40", "60", 2.5f.ToString("F3"), (-1f).ToString("F3"), "7002", "42", "52", "Juri" }, rows[1]);
            // The system row: the combo counter, the frame counter and the distance, 2.5 - 1.25 =
            // 1.25, unformatted.
            Assert.Equal("12", rows[2][0]);
            Assert.True(uint.Parse(rows[2][1]) > 0);
            Assert.Equal(1.25f.ToString(), rows[2][2]);
        }

        [Fact]
        public void MeterGettersScaleTheRawValues()
        {
            m.Write(B + Stats, new[] { 0x8, 0x6C30 }, 65536000);
            // 65534 is below one unit of 65536, so integer division gives 0 health; 655359
            // likewise gives 0 super meter.
            m.Write(B + Stats, new[] { 0xC, 0x6C30 }, 65534);
            m.Write(B + Stats, new[] { 0x8, 0x6C64 }, 32768000);
            m.Write(B + Stats, new[] { 0x8, 0x6C38 }, 65536000);
            m.Write(B + Stats, new[] { 0xC, 0x6C38 }, 655359);
            m.Write(B + Stats, new[] { 0xC, 0x6C4C }, 2621440);

            // 32768000 / 65536 = 500 stun, 65536000 / 655360 = 100 super, 2621440 / 262144 = 10
            // ultra.
            Assert.Equal(new[] { 1000, 0, 500, 100, 0, 10 }, new[] { m.GetHealth(1), m.GetHealth(2), m.GetStun(1), m.GetSuperMeter(1), m.GetSuperMeter(2), m.GetUltraMeter(2) });
        }

        [Fact]
        public void CharacterNamesFallBackToThePlayerNumber()
        {
            m.Write(B + 0x6A03B8, 43);
            m.Write(B + 0x6A0670, 17);
            Assert.Equal("Decapre", m.GetCharacter(1));
            Assert.Equal("Akuma", m.GetCharacter(2));

            m.Write(B + 0x6A03B8, 44);
            // Ids 44 and -1 have no name, so the player number is shown.
            m.Write(B + 0x6A0670, -1);
            Assert.Equal("P1", m.GetCharacter(1));
            Assert.Equal("P2", m.GetCharacter(2));
        }

        /// <summary>
        /// The charge block holds 100 + offset at offsets 0, 16, 32 and 48; -1 stands for a slot left 0.
        /// </summary>
        [Theory]
        [InlineData(3, 0, 16, -1)]   // E.Honda, Gen, Balrog
        [InlineData(43, 0, 32, 48)]  // Decapre
        [InlineData(2, 16, 32, -1)]  // Chun-Li
        [InlineData(11, 0, 48, -1)]  // M.Bison
        [InlineData(6, 0, 16, 32)]   // Guile, Deejay
        [InlineData(4, 0, 16, 48)]   // Blanka
        [InlineData(9, 16, 0, 32)]   // Vega
        [InlineData(31, -1, 0, -1)]  // Dudley
        [InlineData(0, -1, -1, -1)]  // every other character
        public void ChargeLayoutFollowsTheCharacter(int character, int first, int second, int third)
        {
            // Each offset holds 100 + offset, so a value shows which slot it came from; for Vega,
            // id 9, the result is 116, 100, 132.
            m.Write(B + 0x6A0670, character);
            for (int offset = 0; offset <= 48; offset += 16)
                m.Write(B + Stats + 0x20, new[] { 0xC, 0x1594, 4 + offset }, 100 + offset);

            Assert.Equal(new[] { first, second, third }.Select(o => o < 0 ? 0 : 100 + o), m.GetCharacterCharge(2));
        }

        [Fact]
        public void CameraInfoReadsTheCameraBlock()
        {
            var block = new float[24];
            // Position at 0 to 2, target at 4 to 6, roll at 8 and zoom at 18; the gaps stay zero
            // so a read from the wrong float fails.
            block[0] = 1; block[1] = 2; block[2] = 3; block[4] = 4; block[5] = 5; block[6] = 6; block[8] = 7; block[18] = 8;
            m.Write(B + Camera, new[] { 0x130, 0x90 }, block.SelectMany(BitConverter.GetBytes).ToArray());

            var info = m.GetCameraInfo();

            Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { info.PositionX, info.PositionY, info.PositionZ, info.TargetX, info.TargetY, info.TargetZ, info.Roll, info.Zoom });
        }

        [Fact]
        public void CameraSettersReadBackThroughTheGetters()
        {
            m.SetCamX(1); m.SetCamY(2); m.SetCamZ(3);
            m.SetCamTargetX(4); m.SetCamTargetY(5); m.SetCamTargetZ(6);
            m.SetCamRoll(7f); m.SetCamZoom(8);

            Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { m.GetCameraPositionX(), m.GetCameraPositionY(), m.GetCameraPositionZ(), m.GetCameraTargetX(), m.GetCameraTargetY(), m.GetCameraTargetZ(), m.GetCamRoll(), m.GetCamZoom() });
        }

        [Fact]
        public void MatchInfoReadsPlayerTwoFieldsAfterPlayerOnes()
        {
            // Every uint of the block holds its own offset.
            m.Write(B + 0x6A0EC4, new[] { 0x0 }, Enumerable.Range(0, 0x500 / 4).SelectMany(i => BitConverter.GetBytes(i * 4)).ToArray());

            var info = m.GetMatchInfo();

            // The first four player 2 counters sit 448 bytes past player 1's, e.g. crouches at 172
            // and 620.
            Assert.Equal(new uint[] { 172, 620, 324, 772, 328, 776, 456, 904, 344, 372, 1072, 1076 },
                new[] { info.P1Crouches, info.P2Crouches, info.P1KnockedDown, info.P2KnockedDown, info.P1KnockDowns, info.P2KnockDowns, info.P1DelayedWakeups, info.P2DelayedWakeups, info.P1WinsByVictory, info.P2WinsByVictory, info.CurrentRound, info.MatchRounds });
            // 472 is the offset read, cast to the enum, not a named member.
            Assert.Equal((SF4Memory.RoundWinLetterEnum)472, info.P2Round2WinLetter);
        }

        [Fact]
        public void FrameCountMovesOnByItself()
        {
            uint before = m.GetFrameCount();
            Thread.Sleep(250);
            Assert.True(m.GetFrameCount() > before);
        }

        [Fact]
        public void ActiveBoxDataFollowsLinksAndStopsAtACycle()
        {
            // Three records in player 1's hit box block: A links to B and itself, B to C, C back to A and B.
            int a = m.CalculatePointer(B + Stats, new[] { 0x8, 0x134, 0x0, 0x0, 0x0 }), b = a + 0x100, c = a + 0x200;
            foreach (var (record, mark, links) in new[] { (a, 1, new[] { b, a }), (b, 2, new[] { c, 0 }), (c, 3, new[] { a, b }) })
            {
                m.Write(record, (byte)mark);
                m.Write(record + 0xA4, links[0]);
                m.Write(record + 0xA8, links[1]);
            }
            // The list's head at 0x20 points at record A.
            m.Write(B + Stats, new[] { 0x8, 0x134, 0x20 }, (long)a);

            var boxes = m.GetActiveBoxData(m.GetActiveHitboxAddresses(1));

            // Each record is read once despite A linking to itself and C back to A and B.
            Assert.Equal(new byte[] { 1, 2, 3 }, boxes.Select(box => box[0]));
            Assert.All(boxes, box => Assert.Equal(0xB0, box.Length));
        }

        [Fact]
        public void InputViewerReadsTheLatestEntryPerPlayer()
        {
            m.Write(0xAA97C0, 3);
            // Player 1's latest entry is at 0xAA96BC + 3 × 8, read through its index at 0xAA97C0.
            m.Write(0xAA96BC + 3 * 8, (int)(SF4Memory.InputViewerEnum.Down | SF4Memory.InputViewerEnum.LightPunch));
            m.Write(0xAA98CC, 3);
            // Player 2's entries start at 0xAA97C8, so index 3 reads 0xAA97C8 + 24.
            m.Write(0xAA97E0, (int)SF4Memory.InputViewerEnum.HeavyKick);
            Assert.Equal(SF4Memory.InputViewerEnum.Down | SF4Memory.InputViewerEnum.LightPunch, m.GetInputFromInputViewer(1));
            Assert.Equal(SF4Memory.InputViewerEnum.HeavyKick, m.GetInputFromInputViewer(2));

            // Player 2's index 32 wraps to the entry before index 1.
            m.Write(0xAA98CC, 32);
            m.Write(0xAA97C8, (int)SF4Memory.InputViewerEnum.Up);
            Assert.Equal(SF4Memory.InputViewerEnum.Up, m.GetInputFromInputViewer(2));
        }

        [Fact]
        public void SpeedPauseAndInputWritesLandInTheGame()
        {
            m.SetSpeed(3);
            Assert.Equal(3, m.GetSpeed());

            m.PauseGame(true);
            // Pause writes 1 at this address and unpause writes 0.
            Assert.Equal(1u, m.ReadUInt(B + 0x6A2284));
            m.PauseGame(false);
            Assert.Equal(0u, m.ReadUInt(B + 0x6A2284));

            m.SendInput(SF4Memory.InputEnum.Down | SF4Memory.InputEnum.LightPunch, 1);
            m.SendInput(SF4Memory.InputEnum.HeavyKick, 2);
            // Player 1's input lands at 0x68DC18 past the base and player 2's at 0x68DC68.
            Assert.Equal(new uint[] { 18, 1 << 11 }, new[] { m.ReadUInt(B + 0x68DC18), m.ReadUInt(B + 0x68DC68) });
        }

        /// <summary>
        /// Runs one branch of a patch over a span filled with 0xCC and returns the span.
        /// </summary>
        private byte[] Patch(int start, int length, Action branch)
        {
            // Filling with 0xCC makes every byte a branch writes stand out, unless it writes 0xCC
            // itself.
            m.Write(start, Enumerable.Repeat((byte)0xCC, length).ToArray());
            branch();
            return m.ReadArrayOfBytes(start, length);
        }

        [Theory]
        [InlineData(0, 0x57274E, 0x70, true)]
        [InlineData(1, 0x51013D, 0x2857, true)]
        [InlineData(2, 0x554011, 6, false)]
        [InlineData(3, 0x572B87, 6, false)]
        public void CodePatchesPutBackTheBytesTheOtherBranchReplaced(int patch, int start, int length, bool nop)
        {
            // Negation lines up each setter so that apply(true) is the branch that replaces the
            // bytes.
            var apply = new Action<bool>[] { m.ApplyNOPToCamFunction, on => m.SetManualInput(!on), on => m.CinematicCamera(!on), m.SetCamShake }[patch];

            var applied = Patch(start, length, () => apply(true));
            var restored = Patch(start, length, () => apply(false));

            var changed = Enumerable.Range(0, length).Where(i => applied[i] != 0xCC).ToArray();
            Assert.NotEmpty(changed);
            // Restoring writes exactly the positions the patch changed.
            Assert.Equal(changed, Enumerable.Range(0, length).Where(i => restored[i] != 0xCC));
            // NOP patches change bytes to 0x90 only.
            Assert.True(!nop || changed.All(i => applied[i] == 0x90));
            // At least one byte differs between the two branches.
            Assert.Contains(changed, i => applied[i] != restored[i]);
        }

        [Fact]
        public void LobbyIdsStopAtTheFirstGapOrRepeatAndNeedALobbyMode()
        {
            m.Write(B + GameMode, (int)SF4Memory.GameModeEnum.Ranked);
            // Ids stop at the repeat of Steam + 1, leaving two.
            m.Write(B + 0x680640, new[] { 0x0, 0x478, 0x0 }, new[] { Steam + 1, Steam + 2, Steam + 1, Steam + 3 }.SelectMany(BitConverter.GetBytes).ToArray());
            Assert.Equal(new[] { Steam + 1, Steam + 2 }, m.GetLobbySteam64IDs());

            m.Write(B + GameMode, (int)SF4Memory.GameModeEnum.Endless);
            // A zero at the second id is a gap, leaving only the first.
            m.Write(B + 0x680640, new[] { 0x0, 0x478, 0x8 }, 0L);
            Assert.Equal(new[] { Steam + 1 }, m.GetLobbySteam64IDs());

            m.Write(B + GameMode, (int)SF4Memory.GameModeEnum.TrainingRoom);
            // Training room is not a lobby mode, so no list is returned.
            Assert.Null(m.GetLobbySteam64IDs());
        }

        [Fact]
        public async Task KickPlayerWritesTheIdAndWaitsForTheLobbyToShrink()
        {
            var slot = new[] { 0x14, 0x4, 0x44, 0x528 };
            // With a lobby count of 0 the first kick has nothing to wait for.
            m.Write(B + LobbyCount, 0);
            m.Write(0x64DD2C, (byte)0);
            m.Write(0x64DF1C, (byte)1);
            m.KickPlayer(Steam + 7);
            Assert.Equal(0, m.ReadArrayOfBytes(0x64DF1C, 1)[0]);
            Assert.Equal(Steam + 7, m.ReadLong(B + 0x8B1A9C, slot));
            // The kick also writes this value beside the id, 8 bytes before it.
            Assert.Equal(0x44FA80u, m.ReadUInt(B + 0x8B1A9C, new[] { 0x14, 0x4, 0x44, 0x520 }));
            Assert.Equal(0xFF, m.ReadArrayOfBytes(0x64DD2C, 1)[0]);

            m.Write(B + LobbyCount, 2);
            m.Write(0x64DD2C, (byte)0);
            // The lobby shrinks to 1 after half a second, so the second kick blocks for at least
            // 400 ms and must end within four seconds.
            var leaves = Task.Run(() => { Thread.Sleep(500); m.Write(B + LobbyCount, 1); });
            var watch = System.Diagnostics.Stopwatch.StartNew();
            m.KickPlayer(Steam + 8);
            Assert.InRange(watch.ElapsedMilliseconds, 400, 4000);
            Assert.Equal(Steam + 8, m.ReadLong(B + 0x8B1A9C, slot));
            Assert.Equal(0xFF, m.ReadArrayOfBytes(0x64DD2C, 1)[0]);
            await leaves;
        }
    }
}
