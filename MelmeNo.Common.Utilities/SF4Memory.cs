/*
 * Wraps a MemoryReader attached to a process named SSFIV and turns fixed offsets and pointer
 * chains into typed reads and writes of game state. Most addresses are relative to BaseAddress,
 * which adds 0x6f40 to the reader's own base. Code-byte patches, the input viewer and a few other
 * reads use absolute addresses instead. Player-specific reads follow a chain whose first offset is
 * 0x8 for player 1 and 0xC for any other player number. Nothing works until OpenSF4Process (or
 * InitializeMemory) has attached, and the lobby methods poll with Thread.Sleep, blocking the
 * caller for up to about five seconds.
 */
using MelmeNo.Common.Utilities.MemoryEditor;
using MelmeNo.Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using System.Threading;

namespace MelmeNo.Common.Utilities
{
    /// <summary>
    /// Adds no instance fields of its own, so every call goes straight to the attached process
    /// through the inherited read, write and CalculatePointer members.
    /// </summary>
    public class SF4Memory : MemoryReader
    {
        #region Fields

        /// <summary>
        /// These are offsets from BaseAddress to the root pointers of the camera, player stats,
        /// frame counter and combo counter chains. Each is added to BaseAddress before the chain
        /// offsets are followed.
        /// </summary>
        private const int CameraAddress = 0x6A0E9C;
        private const int StatsAddress = 0x6A0E8C;
        private const int FrameCounterBase = 0x6A0EB0;
        private const int ComboCounterBase = 0x6A0E90;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Hides the reader's BaseAddress with a value 0x6f40 higher. Every call here that passes
        /// BaseAddress plus an offset uses this shifted value, while bare addresses such as
        /// 0x572B87 do not. Code holding a plain MemoryReader reference sees the unshifted base,
        /// since this property is not an override.
        /// </summary>
        public int BaseAddress
        {
            get { return base.BaseAddress + 0x6f40; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Writes the array one byte per Write call, starting at startaddress and moving up by one,
        /// and an empty array writes nothing. The code-byte patches below all pass absolute
        /// addresses to it.
        /// </summary>
        private void WriteBytes(int startaddress, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                Write(startaddress + i, bytes[i]);
            }
        }

        #region General

        /// <summary>
        /// Discards the bool from OpenSF4Process, so a caller that needs to know whether attaching
        /// succeeded should call OpenSF4Process itself.
        /// </summary>
        public void InitializeMemory()
        {
            OpenSF4Process();
        }

        /// <summary>
        /// Attaches by process name through the inherited OpenProcess and returns its result. This
        /// must run before any read or write.
        /// </summary>
        public bool OpenSF4Process()
        {
            return OpenProcess("SSFIV");
        }

        /// <summary>
        /// Follows the pointer at BaseAddress + FrameCounterBase and reads the uint 0x28 past it.
        /// GetAllPlayerInfo repeats the same read for its system row.
        /// </summary>
        public uint GetFrameCount()
        {
            return ReadUInt(BaseAddress + FrameCounterBase, new int[] { 0x28 });
        }

        /// <summary>
        /// Maps the raw character ID to a display name: IDs 0 to 43 have names, and anything else
        /// yields "P" plus the player number, so an ID of 44 for player 2 returns "P2".
        /// GetCharacterCharge switches on these exact strings, so renaming a case here changes
        /// which charge layout it picks.
        /// </summary>
        public String GetCharacter(int player)
        {
            // Player 1 reads BaseAddress + 0x6A03B8, while every other player number reads
            // BaseAddress + 0x6A0670.
            uint characterId = ReadUInt(BaseAddress + (player == 1 ? 0x6A03B8 : 0x6A0670));

            switch (characterId)
            {
                case 0:
                    return "Ryu";

                case 1:
                    return "Ken";

                case 2:
                    return "Chun-Li";

                case 3:
                    return "E.Honda";

                case 4:
                    return "Blanka";

                case 5:
                    return "Zangief";

                case 6:
                    return "Guile";

                case 7:
                    return "Dhalsim";

                case 8:
                    return "Balrog";

                case 9:
                    return "Vega";

                case 10:
                    return "Sagat";

                case 11:
                    return "M.Bison";

                case 12:
                    return "C.Viper";

                case 13:
                    return "Rufus";

                case 14:
                    return "El Fuerte";

                case 15:
                    return "Abel";

                case 16:
                    return "Seth";

                case 17:
                    return "Akuma";

                case 18:
                    return "Gouken";

                case 19:
                    return "T.Hawk";

                case 20:
                    return "Cammy";

                case 21:
                    return "Fei Long";

                case 22:
                    return "Deejay";

                case 23:
                    return "Sakura";

                case 24:
                    return "Rose";

                case 25:
                    return "Gen";

                case 26:
                    return "Dan";

                case 27:
                    return "Guy";

                case 28:
                    return "Cody";

                case 29:
                    return "Ibuki";

                case 30:
                    return "Makoto";

                case 31:
                    return "Dudley";

                case 32:
                    return "Adon";

                case 33:
                    return "Hakan";

                case 34:
                    return "Juri";

                case 35:
                    return "Yun";

                case 36:
                    return "Yang";

                case 37:
                    return "Evil Ryu";

                case 38:
                    return "Oni";

                case 39:
                    return "Rolento";

                case 40:
                    return "Elena";

                case 41:
                    return "Poison";

                case 42:
                    return "Hugo";

                case 43:
                    return "Decapre";

                default:
                    return "P" + player;
            }
        }

        /// <summary>
        /// The camera getters all follow the pointer at BaseAddress + CameraAddress, then 0x130,
        /// and read a float. Position is at 0x90, 0x94 and 0x98, target at 0xA0, 0xA4 and 0xA8,
        /// roll at 0xB0 and zoom at 0xD8. The setters further down write the same offsets, and
        /// GetCameraInfo reads them all in one block.
        /// </summary>
        public float GetCameraPositionX()
        {
            return ReadFloat(BaseAddress + CameraAddress, new int[] { 0x130, 0x90 });
        }

        public float GetCameraPositionY()
        {
            return ReadFloat(BaseAddress + CameraAddress, new int[] { 0x130, 0x94 });
        }

        public float GetCameraPositionZ()
        {
            return ReadFloat(BaseAddress + CameraAddress, new int[] { 0x130, 0x98 });
        }

        public float GetCameraTargetX()
        {
            return ReadFloat(BaseAddress + CameraAddress, new int[] { 0x130, 0xA0 });
        }

        public float GetCameraTargetY()
        {
            return ReadFloat(BaseAddress + CameraAddress, new int[] { 0x130, 0xA4 });
        }

        public float GetCameraTargetZ()
        {
            return ReadFloat(BaseAddress + CameraAddress, new int[] { 0x130, 0xA8 });
        }

        public float GetCamZoom()
        {
            return ReadFloat(BaseAddress + CameraAddress, new int[] { 0x130, 0xD8 });
        }

        /// <summary>
        /// The player stat getters follow the chain 0x8 or 0xC, then a field offset, and scale the
        /// raw uint by integer division. Convert.ToInt32 throws OverflowException when the raw uint
        /// exceeds int.MaxValue.
        /// </summary>
        public int GetHealth(int player)
        {
            var health = Convert.ToInt32(ReadUInt(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x6c30 }));
            // Integer division truncates: a raw 65536000 gives 1000, and any raw value below 65536
            // gives 0.
            return health / 65536;
        }

        public int GetStun(int player)
        {
            var stun = Convert.ToInt32(ReadUInt(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x6c64 }));
            // A raw 32768000 (500 × 65536) gives 500.
            return stun / 65536;
        }

        public int GetSuperMeter(int player)
        {
            var superMeter = Convert.ToInt32(ReadUInt(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x6c38 }));
            // Divides by 655360, ten times the stun divisor, so a raw 65536000 gives 100 and
            // anything below 655360 reads as 0.
            superMeter /= 655360;
            return superMeter;
        }

        public int GetUltraMeter(int player)
        {
            uint ultraMeter = ReadUInt(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x6c4c });
            // A raw 2621440 (10 × 262144) gives 10.
            return (Convert.ToInt32(ultraMeter) / 262144);
        }

        /// <summary>
        /// X and Y are adjacent floats at 0x70 and 0x74 of the player structure, which
        /// GetAllPlayerInfo reads together as one 8-byte block.
        /// </summary>
        public float GetPlayerPositionX(int player)
        {
            return ReadFloat(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x70 });
        }

        public float GetPlayerPositionY(int player)
        {
            return ReadFloat(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x74 });
        }

        /// <summary>
        /// Takes the absolute difference, so player order does not matter: X values 1.5 and -0.5
        /// give 2.0.
        /// </summary>
        public float GetDistance()
        {
            return Math.Abs(GetPlayerPositionX(1) - GetPlayerPositionX(2));
        }

        public int GetComboCounter()
        {
            // Convert.ToInt32 throws OverflowException if the raw uint is above int.MaxValue.
            return Convert.ToInt32(ReadUInt(BaseAddress + ComboCounterBase, new int[] { 0x130 }));
        }

        /// <summary>
        /// The box readers return raw byte blocks for the caller to parse. They differ in base
        /// (StatsAddress, StatsAddress + 0x1C or StatsAddress - 0x56A0), in the chain after the
        /// player slot, and in length. Hurt boxes read 0x62A0 bytes directly from offset 0x2190 of
        /// the player structure, while the others first dereference several further pointers.
        /// </summary>
        public byte[] GetHurtBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x2190 }, 0x62A0);
        }

        public byte[] GetHitBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x134, 0x0, 0x0, 0x0 }, 0x62A0);
        }

        /// <summary>
        /// Grab and proximity boxes read only 0xAD bytes after three extra zero-offset
        /// dereferences, against 0x62A0 for hit boxes.
        /// </summary>
        public byte[] GetGrabBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x138, 0x0, 0x0, 0x0 }, 0xad);
        }

        public byte[] GetProximityBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x130, 0x0, 0x0, 0x0 }, 0xad);
        }

        /// <summary>
        /// The projectile variants start from StatsAddress + 0x1C rather than StatsAddress, so
        /// their 0x8/0xC slot is read from a different pointer table than the other player reads.
        /// </summary>
        public byte[] GetProjectileProximityBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress + 0x001C, new int[] { player == 1 ? 0x8 : 0xC, 0x90, 0x0, 0x0, 0x0 }, 0x1000);
        }

        public byte[] GetFireballBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress + 0x001C, new int[] { player == 1 ? 0x8 : 0xC, 0x98, 0x0, 0xf8, 0x1B0 }, 0x2500);
        }

        /// <summary>
        /// This one starts 0x56A0 below StatsAddress and reads 0x1A0 bytes through offsets 0x138,
        /// 0x0, 0x1F8 and 0x1B0.
        /// </summary>
        public byte[] GetYogaFlameBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress - 0x56A0, new int[] { player == 1 ? 0x8 : 0xC, 0x138, 0x0, 0x1f8, 0x1B0 }, 0x1a0);
        }

        public byte[] GetKnifeKunaiBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress + 0x001C, new int[] { player == 1 ? 0x8 : 0xC, 0x90, 0x0, 0xf8, 0x1B0 }, 0x500);
        }

        public byte[] GetPalmBoxes(int player)
        {
            return ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x13C, 0x0, 0x0, 0x0 }, 0x500);
        }

        /// <summary>
        /// CalculatePointer resolves the chain to an address without reading the final value, and
        /// the uint is then read 0x4CEA bytes past it. The cast to int wraps values above
        /// int.MaxValue to negatives rather than throwing. GetAllPlayerInfo reads only the low two
        /// bytes at the same place.
        /// </summary>
        public int GetInterruptFrame(int player)
        {
            return (int)ReadUInt(CalculatePointer(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x2190 }) + 0x4CEA);
        }

        /// <summary>
        /// Reads the uint at 0x18 of the structure reached through offset 0xB0, and GetAnimFrame
        /// reads a ushort six bytes later at 0x1E.
        /// </summary>
        public uint GetAnimationScript(int player)
        {
            return ReadUInt(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0xB0, 0x18 });
        }

        public ushort GetAnimFrame(int player)
        {
            byte[] animFrame = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0xB0, 0x1E }, 0x2);
            return BitConverter.ToUInt16(animFrame, 0);
        }

        /// <summary>
        /// Reads two floats 4 bytes apart at absolute addresses without BaseAddress: element 0
        /// comes from 0xAAD7B4 and element 1 from 0xAAD7B8.
        /// </summary>
        public float[] GetTransform()
        {
            return new float[] { ReadFloat(0xAAD7B4), ReadFloat(0xAAD7B8) };
        }

        /// <summary>
        /// Toggles six 8-byte spots at fixed absolute addresses. True calls WriteNoOperation over
        /// each spot, and false writes a specific 8-byte sequence back to each. The addresses and
        /// lengths in both branches must stay paired, because each array restores exactly the span
        /// the other branch cleared.
        /// </summary>
        public void ApplyNOPToCamFunction(bool disableCameraFunctions)
        {
            if (disableCameraFunctions)
            {
                WriteNoOperation(0x57274E, 0x8);
                WriteNoOperation(0x57275B, 0x8);
                WriteNoOperation(0x57277F, 0x8);
                WriteNoOperation(0x57278C, 0x8);
                WriteNoOperation(0x5727A0, 0x8);
                WriteNoOperation(0x5727B5, 0x8);
            }
            else
            {
                // Each array is 8 bytes, matching the 0x8 length cleared in the other branch, and
                // goes to the address in the same position below.
                byte[] originalD90 = new byte[] { 0x66, 0x0F, 0xD6, 0x88, 0x90, 0x00, 0x00, 0x00 };
                byte[] originalD98 = new byte[] { 0x66, 0x0F, 0xD6, 0x88, 0x98, 0x00, 0x00, 0x00 };
                byte[] originalDA0 = new byte[] { 0x66, 0x0F, 0xD6, 0x88, 0xA0, 0x00, 0x00, 0x00 };
                byte[] originalDA8 = new byte[] { 0x66, 0x0F, 0xD6, 0x88, 0xA8, 0x00, 0x00, 0x00 };
                byte[] originalBB0 = new byte[] { 0xF3, 0x0F, 0x11, 0xA0, 0xB0, 0x00, 0x00, 0x00 };
                byte[] originalBD8 = new byte[] { 0xF3, 0x0F, 0x11, 0x80, 0xD8, 0x00, 0x00, 0x00 };

                WriteBytes(0x57274E, originalD90);
                WriteBytes(0x57275B, originalD98);
                WriteBytes(0x57277F, originalDA0);
                WriteBytes(0x57278C, originalDA8);
                WriteBytes(0x5727A0, originalBB0);
                WriteBytes(0x5727B5, originalBD8);
            }
        }

        public void PauseGame(bool pause)
        {
            // Writes 1 to pause and 0 to resume at BaseAddress + 0x6A2284, the sum of 0x697484 and
            // 0xAE00.
            Write(BaseAddress + 0x697484 + 0xAE00, pause ? 0x1 : 0x0);
        }

        public void DisableCameraLockOnPause()
        {
            // Follows the pointer at BaseAddress + 0x6A0298 (0x695498 + 0xAE00) and writes 0 at
            // offsets 0x32C and 0x42C behind it.
            Write(BaseAddress + 0x695498 + 0xAE00, new int[] { 0x32C }, 0x0);
            Write(BaseAddress + 0x695498 + 0xAE00, new int[] { 0x42C }, 0x0);
        }

        /// <summary>
        /// Writes one of two 6-byte sequences at absolute 0x554011: enabled writes the game's
        /// original conditional jump, and disabled the patch, an unconditional jump to the same
        /// place. Both arrays are the same length, so toggling only ever touches those six bytes.
        /// </summary>
        public void CinematicCamera(bool enabled)
        {
            byte[] patch = new byte[] { 0xE9, 0x97, 0x00, 0x00, 0x00, 0x90 };
            byte[] original = new byte[] { 0x0F, 0x84, 0x96, 0x00, 0x00, 0x00 };

            if (enabled)
            {
                WriteBytes(0x554011, original);
            }
            else
            {
                WriteBytes(0x554011, patch);
            }
        }

        /// <summary>
        /// Uses the same six-byte toggle at 0x572B87, with the same pairing as CinematicCamera.
        /// </summary>
        public void SetCamShake(bool enabled)
        {
            byte[] original = new byte[] { 0x0F, 0x84, 0x3A, 0x01, 0x00, 0x00 };
            byte[] patch = new byte[] { 0xE9, 0x3B, 0x01, 0x00, 0x00, 0x90 };

            if (enabled)
            {
                WriteBytes(0x572B87, original);
            }
            else
            {
                WriteBytes(0x572B87, patch);
            }
        }


        /// <summary>
        /// The head position getters use fixed player slots, 0x8 for P1 and 0xC for P2, with X at
        /// 0x16F0 and Y 4 bytes later.
        /// </summary>
        public float GetP1HeadX()
        {
            return ReadFloat(BaseAddress + StatsAddress, new int[] { 0x8, 0x16F0 });
        }

        public float GetP1HeadY()
        {
            return ReadFloat(BaseAddress + StatsAddress, new int[] { 0x8, 0x16F4 });
        }

        public float GetP2HeadX()
        {
            return ReadFloat(BaseAddress + StatsAddress, new int[] { 0xC, 0x16F0 });
        }

        public float GetP2HeadY()
        {
            return ReadFloat(BaseAddress + StatsAddress, new int[] { 0xC, 0x16F4 });
        }

        /// <summary>
        /// Reads the roll float at 0x130, 0xB0, which SetCamRoll below writes.
        /// </summary>
        public float GetCamRoll()
        {
            return ReadFloat(BaseAddress + CameraAddress, new int[] { 0x130, 0xB0 });
        }

        /// <summary>
        /// Each camera setter writes its float to the same chain offset its getter reads, one field
        /// per call, so moving both position and target takes six separate writes.
        /// </summary>
        public void SetCamX(float value)
        {
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0x90 }, value);
        }

        public void SetCamY(float value)
        {
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0x94 }, value);
        }

        public void SetCamZ(float value)
        {
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0x98 }, value);
        }

        public void SetCamVector(Vector3D vector)
        {
            // Vector3D components are doubles; the camera holds floats, so each is narrowed to 4
            // bytes and the array is 12 bytes: X, then Y, then Z.
            Byte[] bytes = BitConverter.GetBytes((float)vector.X).Concat(BitConverter.GetBytes((float)vector.Y)).Concat(BitConverter.GetBytes((float)vector.Z)).ToArray();
            // Writes all 12 bytes in one call over the position at offset 0x90 of the camera structure.
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0x90 }, bytes);
        }

        public void SetCamTargetX(float value)
        {
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0xA0 }, value);
        }

        public void SetCamTargetY(float value)
        {
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0xA4 }, value);
        }

        public void SetCamTargetZ(float value)
        {
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0xA8 }, value);
        }

        public void SetCamZoom(float value)
        {
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0xD8 }, value);
        }

        /// <summary>
        /// Speed is read and written as a 32-bit value at BaseAddress + 0x6A1C08, and the uint read
        /// is cast to int, wrapping values above int.MaxValue.
        /// </summary>
        public int GetSpeed()
        {
            return (int)ReadUInt(BaseAddress + 0x6A1C08);
        }

        public void SetSpeed(int value)
        {
            Write(BaseAddress + 0x6A1C08, value);
        }

        public void SetCamRoll(float value)
        {
            Write(BaseAddress + CameraAddress, new int[] { 0x130, 0xB0 }, value);
        }

        /// <summary>
        /// Reads the uint at 0x60DC for player 1, or 0x60E0 for anyone else, past the frame-counter
        /// pointer.
        /// </summary>
        public uint GetInputs(int player)
        {
            return ReadUInt(BaseAddress + FrameCounterBase, new int[] { player == 1 ? 0x60DC : 0x60E0 });
        }

        /// <summary>
        /// Returns true only when the uint at 0x6e6c of the player structure is exactly 0, so any
        /// non-zero value counts as not left.
        /// </summary>
        public bool IsPlayerToTheLeft(int player)
        {
            var state = ReadUInt(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x6e6c });
            return state == 0;
        }

        /// <summary>
        /// Builds a jagged array for display. data[0] and data[1] hold ten strings each for players
        /// 1 and 2, in the order health, stun, super, ultra, X, Y, animation script, animation
        /// frame, interrupt frame and character name. data[2] holds combo count, frame count and
        /// distance. One 500-byte block per player replaces separate calls to the single-value
        /// getters.
        /// </summary>
        public string[][] GetAllPlayerInfo()
        {
            string[][] data = new string[3][];

            // Offsets into this block line up with the single getters: 0 is 0x6C30 (health), 8 is
            // 0x6C38 (super), 28 is 0x6C4C (ultra) and 52 is 0x6C64 (stun).
            byte[] p1data = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { 0x8, 0x6C30 }, 500);
            byte[] p2data = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { 0xC, 0x6C30 }, 500);
            // Eight bytes from 0x70 cover X in bytes 0 to 3 and Y in bytes 4 to 7.
            byte[] p1x = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { 0x8, 0x70 }, 8);
            byte[] p2x = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { 0xC, 0x70 }, 8);
            // Eight bytes from 0xB0 then 0x18 give the animation script uint at byte 0 and the
            // animation frame ushort at byte 6, which is offset 0x1E.
            byte[] p1anim = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { 0x8, 0xB0, 0x18 }, 8);
            byte[] p2anim = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { 0xC, 0xB0, 0x18 }, 8);

            // X values are decoded once and reused for both the distance and the displayed
            // positions, so the distance always matches the positions shown.
            float p1floatX = BitConverter.ToSingle(p1x, 0);
            float p2floatX = BitConverter.ToSingle(p2x, 0);
            float dist = Math.Abs(p1floatX - p2floatX);

            string[] systemdata = new string[]
                {
                    ReadUInt(BaseAddress + ComboCounterBase, new int[] { 0x130 }).ToString(),
                    ReadUInt(BaseAddress + FrameCounterBase, new int[] { 0x28 }).ToString(),
                    dist.ToString(),
                };

            // Divisions run on uint values before formatting, so no Convert.ToInt32 overflow can
            // occur here. Positions use "F3", so 1.25 becomes "1.250" with the current culture's
            // separator.
            string[] p1 = new string[]
                    {
                        (BitConverter.ToUInt32(p1data, 0) / 65536).ToString(),
                        (BitConverter.ToUInt32(p1data, 52) / 65536).ToString(),
                        (BitConverter.ToUInt32(p1data, 8) / 655360).ToString(),
                        (BitConverter.ToUInt32(p1data, 28) / 262144).ToString(),
                        p1floatX.ToString("F3"),
                        BitConverter.ToSingle(p1x, 4).ToString("F3"),
                        BitConverter.ToUInt32(p1anim, 0).ToString(),
                        BitConverter.ToUInt16(p1anim, 6).ToString(),
                        BitConverter.ToUInt16(ReadArrayOfBytes(CalculatePointer(BaseAddress + StatsAddress, new int[] { 0x8, 0x2190 }) + 0x4CEA, 2), 0).ToString(),
                        GetCharacter(1)
                    };

            // Mirrors the player 1 row with slot 0xC, so any change to the field order must be
            // made in both rows to keep the columns aligned for callers.
            string[] p2 = new string[]
                    {
                        (BitConverter.ToUInt32(p2data, 0) / 65536).ToString(),
                        (BitConverter.ToUInt32(p2data, 52) / 65536).ToString(),
                        (BitConverter.ToUInt32(p2data, 8) / 655360).ToString(),
                        (BitConverter.ToUInt32(p2data, 28) / 262144).ToString(),
                        p2floatX.ToString("F3"),
                        BitConverter.ToSingle(p2x, 4).ToString("F3"),
                        BitConverter.ToUInt32(p2anim, 0).ToString(),
                        BitConverter.ToUInt16(p2anim, 6).ToString(),
                        BitConverter.ToUInt16(ReadArrayOfBytes(CalculatePointer(BaseAddress + StatsAddress, new int[] { 0xC, 0x2190 }) + 0x4CEA, 2), 0).ToString(),
                        GetCharacter(2)
                    };
            data[0] = p1;
            data[1] = p2;
            data[2] = systemdata;

            return data;
        }

        /// <summary>
        /// One 96-byte read starting at camera offset 0x90 replaces eight separate float reads. A
        /// field's index in the block is its offset minus 0x90, so roll at 0xB0 is index 32 and
        /// zoom at 0xD8 is index 72.
        /// </summary>
        public CameraInformationModel GetCameraInfo()
        {
            byte[] cameradata = ReadArrayOfBytes(BaseAddress + CameraAddress, new int[] { 0x130, 0x90 }, 96);

            var info = new CameraInformationModel
            {
                PositionX = BitConverter.ToSingle(cameradata, 0),
                PositionY = BitConverter.ToSingle(cameradata, 4),
                PositionZ = BitConverter.ToSingle(cameradata, 8),
                TargetX = BitConverter.ToSingle(cameradata, 16),
                TargetY = BitConverter.ToSingle(cameradata, 20),
                TargetZ = BitConverter.ToSingle(cameradata, 24),
                Roll = BitConverter.ToSingle(cameradata, 32),
                Zoom = BitConverter.ToSingle(cameradata, 72)
            };
            return info;
        }

        /// <summary>
        /// The active-box address getters read 8 bytes at offset 0x20 of a box-list structure and
        /// split them into two int addresses. Either address may be 0, and their output feeds
        /// GetActiveBoxData.
        /// </summary>
        public int[] GetActiveHitboxAddresses(int player)
        {
            byte[] offsets = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x134, 0x20 }, 8);
            return new int[] { BitConverter.ToInt32(offsets, 0), BitConverter.ToInt32(offsets, 4) };
        }

        public int[] GetActiveProximityBoxAddresses(int player)
        {
            byte[] offsets = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x130, 0x20 }, 8);
            return new int[] { BitConverter.ToInt32(offsets, 0), BitConverter.ToInt32(offsets, 4) };
        }

        public int[] GetActiveGrabBoxAddresses(int player)
        {
            byte[] offsets = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x138, 0x20 }, 8);
            return new int[] { BitConverter.ToInt32(offsets, 0), BitConverter.ToInt32(offsets, 4) };
        }

        public int[] GetActiveProjectileBoxAddresses(int player)
        {
            byte[] offsets = ReadArrayOfBytes(BaseAddress + StatsAddress + 0x001C, new int[] { player == 1 ? 0x8 : 0xC, 0x9C, 0x20 }, 8);
            return new int[] { BitConverter.ToInt32(offsets, 0), BitConverter.ToInt32(offsets, 4) };
        }

        public int[] GetActiveProjectileProximityBoxAddresses(int player)
        {
            byte[] offsets = ReadArrayOfBytes(BaseAddress + StatsAddress + 0x001C, new int[] { player == 1 ? 0x8 : 0xC, 0x90, 0x20 }, 8);
            return new int[] { BitConverter.ToInt32(offsets, 0), BitConverter.ToInt32(offsets, 4) };
        }

        public int[] GetActiveNonFireballProjectileBoxAddresses(int player)
        {
            byte[] offsets = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x13C, 0x20 }, 8);
            return new int[] { BitConverter.ToInt32(offsets, 0), BitConverter.ToInt32(offsets, 4) };
        }

        public int[] GetActiveOtherBoxes(int player)
        {
            byte[] offsets = ReadArrayOfBytes(BaseAddress + StatsAddress + 0x001C, new int[] { player == 1 ? 0x8 : 0xC, 0x94, 0x20 }, 8);
            return new int[] { BitConverter.ToInt32(offsets, 0), BitConverter.ToInt32(offsets, 4) };
        }

        /// <summary>
        /// Collects box records by following links. Each nonzero, unseen address is read as a
        /// 0xB0-byte record, and every record's two link fields are then queued the same way.
        /// Example: input {A, 0} reads A, A links to {B, A} so only B is added, B links to {0, 0},
        /// and the result holds A then B.
        /// </summary>
        public byte[][] GetActiveBoxData(int[] addresses)
        {
            List<byte[]> originalBoxes = new List<byte[]>();
            List<int> inputAddresses = new List<int>();
            foreach (var address in addresses)
            {
                // Zero addresses are skipped, so callers can pass both halves of an address pair
                // without checking them.
                if (address != 0 && !inputAddresses.Contains(address))
                {
                    inputAddresses.Add(address);
                    originalBoxes.Add(ReadArrayOfBytes(address, 0xB0));
                }
            }
            // Re-reads Count on every pass because records are appended inside the loop. This
            // walks the whole chain breadth-first, and a foreach over the list would throw when it
            // is modified.
            for (int i = 0; i < originalBoxes.Count; i++)
            {
                // The seen-address list also stops cycles, since a record linking back to an
                // earlier address adds nothing.
                var linkedAddresses = CheckForAdditionalBoxes(originalBoxes[i]);
                foreach (var address in linkedAddresses)
                {
                    if (address != 0 && !inputAddresses.Contains(address))
                    {
                        inputAddresses.Add(address);
                        originalBoxes.Add(ReadArrayOfBytes(address, 0xB0));
                    }
                }
            }
            // Distinct on byte arrays compares references, and each record here is a separate
            // array, so every collected record is returned.
            return originalBoxes.Distinct().ToArray();
        }

        /// <summary>
        /// Returns the two int32 values at 0xA4 and 0xA8 of a record, which GetActiveBoxData
        /// follows as links to more boxes. The record must be at least 0xAC bytes long, and the
        /// 0xB0 reads satisfy this.
        /// </summary>
        public int[] CheckForAdditionalBoxes(byte[] originalBox)
        {
            return new int[] { BitConverter.ToInt32(originalBox, 0xA4), BitConverter.ToInt32(originalBox, 0xA8) };
        }

        /// <summary>
        /// Returns three charge values for the player, each a ushort from an 80-byte block read
        /// past StatsAddress + 0x20 through the slot, 0x1594 and 4. The character name decides
        /// which of offsets 0, 16, 32 and 48 feed which slot. Characters not listed, including the
        /// "P1"/"P2" fallback, get all zeros.
        /// </summary>
        public int[] GetCharacterCharge(int player)
        {
            int[] values = new int[3];
            string character = GetCharacter(player);
            byte[] bytes = ReadArrayOfBytes(BaseAddress + StatsAddress + 0x20, new int[] { player == 1 ? 0x8 : 0xC, 0x1594, 4 }, 80);

            // Slot order differs per character: Vega puts offset 16 first, and Dudley fills only
            // the middle slot.
            switch (character)
            {
                case "E.Honda":
                case "Gen":
                case "Balrog":
                    values[0] = BitConverter.ToUInt16(bytes, 0);
                    values[1] = BitConverter.ToUInt16(bytes, 16);
                    values[2] = 0;
                    break;

                case "Decapre":
                    values[0] = BitConverter.ToUInt16(bytes, 0);
                    values[1] = BitConverter.ToUInt16(bytes, 32);
                    values[2] = BitConverter.ToUInt16(bytes, 48);
                    break;

                case "Chun-Li":
                    values[0] = BitConverter.ToUInt16(bytes, 16);
                    values[1] = BitConverter.ToUInt16(bytes, 32);
                    values[2] = 0;
                    break;

                case "M.Bison":
                    values[0] = BitConverter.ToUInt16(bytes, 0);
                    values[1] = BitConverter.ToUInt16(bytes, 48);
                    values[2] = 0;
                    break;

                case "Deejay":
                case "Guile":
                    values[0] = BitConverter.ToUInt16(bytes, 0);
                    values[1] = BitConverter.ToUInt16(bytes, 16);
                    values[2] = BitConverter.ToUInt16(bytes, 32);
                    break;

                case "Blanka":
                    values[0] = BitConverter.ToUInt16(bytes, 0);
                    values[1] = BitConverter.ToUInt16(bytes, 16);
                    values[2] = BitConverter.ToUInt16(bytes, 48);
                    break;

                case "Vega":
                    values[0] = BitConverter.ToUInt16(bytes, 16);
                    values[1] = BitConverter.ToUInt16(bytes, 0);
                    values[2] = BitConverter.ToUInt16(bytes, 32);
                    break;

                case "Dudley":
                    values[0] = 0;
                    values[1] = BitConverter.ToUInt16(bytes, 0);
                    values[2] = 0;
                    break;

                default:
                    values[0] = 0;
                    values[1] = 0;
                    values[2] = 0;
                    break;
            }

            return values;
        }

        /// <summary>
        /// Reads 56 bytes from offset 0x1860 and returns the floats at bytes 0, 4, 48 and 52 in
        /// that order, one pair from the start of the block and one from its end.
        /// </summary>
        public float[] GetDistanceBoxes(int player)
        {
            byte[] bytes = ReadArrayOfBytes(BaseAddress + StatsAddress, new int[] { player == 1 ? 0x8 : 0xC, 0x1860 }, 56);
            return new float[] { BitConverter.ToSingle(bytes, 0), BitConverter.ToSingle(bytes, 4), BitConverter.ToSingle(bytes, 48), BitConverter.ToSingle(bytes, 52) };
        }

        /// <summary>
        /// Returns the value that indicates how many people are in the lobby (including the player's own number).
        /// </summary>
        /// <returns></returns>
        public uint GetNumberOfPlayersInLobby()
        {
            return ReadUInt(BaseAddress + 0x6A5B0C);
        }

        /// <summary>
        /// Blocks the calling thread. After the writes it polls the lobby player count every 100 ms
        /// and stops once the count changes, after 50 polls (about five seconds), or at once if the
        /// count is 0. Both exits write 0xFF to 0x64DD2C before returning.
        /// </summary>
        public void KickPlayer(long steamId)
        {
            //Write the steam ID into the candidate player spot and ensure it's always active so that the game registers its ID, then mute all inputs!
            Write(BaseAddress + 0x8B1A9C, new int[] { 0x14, 0x4, 0x44, 0x528 }, steamId);
            // Writes the value 0x44FA80 at offset 0x520 of the same structure that takes the ID at
            // 0x528.
            Write(BaseAddress + 0x8B1A9C, new int[] { 0x14, 0x4, 0x44, 0x520 }, 0x44FA80);

            // A single zero byte goes to absolute 0x64DF1C before the count is sampled.
            WriteBytes(0x64DF1C, new Byte[] { 0 });
            //after this unfortunately we have to wait some time. To check how long we need to wait, we compare the number of players we registered earlier
            //with the new number of players in the lobby. Right when this value changes, it means our mute has worked, and the other player is disconnected!
            //However if the connection closes unexpectedly, this value will never change, so we count the frames that pass and rollback if we are waiting too long.

            uint oldPlayerNb = GetNumberOfPlayersInLobby();

            // Read right after oldPlayerNb, so the two normally match and the loop sleeps at least
            // once unless the count is 0 or has already changed.
            uint newPlayerNb = GetNumberOfPlayersInLobby();
            int passedFrames = 0;
            // A count of 0 skips the wait entirely.
            while (oldPlayerNb != 0 && oldPlayerNb == newPlayerNb)
            {
                passedFrames++;

                // The counter is checked after incrementing, so the 51st pass gives up after 50
                // sleeps of 100 ms.
                if (passedFrames > 50)
                {
                    WriteBytes(0x64DD2C, new Byte[] { 0xFF });
                    return;
                }

                Thread.Sleep(100);
                newPlayerNb = GetNumberOfPlayersInLobby();
            }
            WriteBytes(0x64DD2C, new Byte[] { 0xFF });
        }

        /// <summary>
        /// Returns up to nine distinct Steam64 IDs from consecutive 8-byte slots. It returns null
        /// if, within about five seconds each, the game mode does not become Ranked or Endless or
        /// slot 0 never holds an in-range ID, so callers must handle null.
        /// </summary>
        public long[] GetLobbySteam64IDs()
        {
            List<long> steamIDs = new List<long>();

            int passedFrames = 0;
            // GetGameMode is read twice per pass, once for each comparison.
            while (GetGameMode() != GameModeEnum.Ranked && GetGameMode() != GameModeEnum.Endless)
            {
                passedFrames += 1;
                if (passedFrames > 50)
                    return null;
                Thread.Sleep(100);
            }

            passedFrames = 0;
            // Waits for slot 0 to contain an ID in the valid range before reading the list,
            // re-reading the slot for each bound.
            while (ReadLong(BaseAddress + 0x680640, new int[] { 0x0, 0x478, 0x0 }) < 76561190000000000 || ReadLong(BaseAddress + 0x680640, new int[] { 0x0, 0x478, 0x0 }) > 76561199999999999)
            {
                passedFrames += 1;
                if (passedFrames > 50)
                    return null;
                Thread.Sleep(100);
            }

            // Offsets 0, 8 and so on up to 64 give nine slots. Reading stops at the first
            // out-of-range value or the first repeat, so slots after a gap are never read.
            for (int i = 0; i <= 64; i += 8)
            {
                long readValue = ReadLong(BaseAddress + 0x680640, new int[] { 0x0, 0x478, i });
                if (readValue >= 76561190000000000 && readValue <= 76561199999999999) // This is what a valid value should be: between 76561190000000000 and 76561199999999999
                {
                    if (steamIDs.Contains(readValue))
                        break;

                    steamIDs.Add(readValue);
                }
                else
                    break;
            }
            return steamIDs.Distinct().ToArray();
        }

        public long GetCurrentUserSteam64Id()
        {
            return ReadLong(BaseAddress + 0x67F490);
        }

        /// <summary>
        /// Follows the pointer at BaseAddress + 0x67FAFC and reads the long 0x6B0 past it.
        /// </summary>
        public long GetLobbyOwnerSteam64Id()
        {
            return ReadLong(BaseAddress + 0x67FAFC, new int[] { 0x0, 0x6B0 });
        }

        public GameModeEnum GetGameMode()
        {
            // The raw uint is cast without checks, so a value with no named member, such as 11,
            // comes back as an unnamed GameModeEnum.
            return (GameModeEnum)ReadUInt(BaseAddress + 0x648E9C);
        }

        /// <summary>
        /// Reads the latest entry of the input-viewer history at absolute addresses, where each
        /// player has a current index and 8-byte entries.
        /// </summary>
        public InputViewerEnum GetInputFromInputViewer(int player)
        {
            var currentIndex = (int)(player == 1 ? ReadUInt(0xAA97C0) : ReadUInt(0xAA98CC));
            // Player 1 reads 0xAA96BC + index × 8, so index 3 reads 0xAA96D4. Player 2 reads
            // 0xAA97D0 + (index − 1) × 8, so index 3 reads 0xAA97E0, and index 32 reads 0xAA97C8,
            // the address index 0 would give.
            uint pressedButtons = player == 1 ? ReadUInt(0xAA96BC + (currentIndex * 0x8)) : currentIndex == 32 ? ReadUInt(0xAA97C8) : ReadUInt(0xAA97D0 + ((currentIndex - 1) * 0x8));
            // The cast keeps unnamed bits, so the result may combine named flags with others.
            return (InputViewerEnum)pressedButtons;
        }

        /// <summary>
        /// Writes the flag value as an int, replacing whatever was there. Player 1 goes to
        /// 0x68DC18, and any other number goes to 0x68DC68, 0x50 bytes further on.
        /// </summary>
        public void SendInput(InputEnum input, int player)
        {
            if (player == 1)
            {
                Write(BaseAddress + 0x68DC18, (int)input);
            }
            else
            {
                Write(BaseAddress + 0x68DC68, (int)input);
            }
        }

        /// <summary>
        /// Toggles three 3-byte spots at absolute addresses: enabled writes the sequences below,
        /// and disabled calls WriteNoOperation over the same three bytes at each address.
        /// </summary>
        public void SetManualInput(bool enabled)
        {
            if (enabled)
            {
                WriteBytes(0x512991, new Byte[] { 0x89, 0x46, 0x14 });
                WriteBytes(0x51013D, new Byte[] { 0x89, 0x5e, 0x28 }); // Set memory input when player 1 has human control (otherwise it's filled with 0s)
                WriteBytes(0x51014B, new Byte[] { 0x89, 0x5E, 0x78 }); // Same thing for player 2
            }
            else
            {
                WriteNoOperation(0x512991, 0x3);
                WriteNoOperation(0x51013D, 0x3);
                WriteNoOperation(0x51014B, 0x3);
            }
        }

        /// <summary>
        /// These are the values of the uint read by GetGameMode, and 11 has no member.
        /// </summary>
        public enum GameModeEnum : uint
        {
            MainMenu = 0,
            ArcadeMode = 1,
            Versus = 2,
            MultiplayerMenu = 3,
            Ranked = 4,
            Endless = 5,
            TeamBattle = 6,
            Tournament = 7,
            ReplayChannel = 8,
            Trial = 9,
            TrainingRoom = 10,
            Startup = 12
        }

        /// <summary>
        /// These are the values held in each player's per-round result fields of the match-stats
        /// block, which GetMatchInfo casts without checks.
        /// </summary>
        public enum RoundWinLetterEnum : uint
        {
            None = 0,
            Victory = 1,
            Draw = 2,
            Super = 3,
            Ultra = 4,
            Cheap = 5,
            Perfect = 6,
            TimeOut = 7
        }

        /// <summary>
        /// A plain snapshot filled only by GetMatchInfo from one memory block. It holds no
        /// reference to the game, so it does not change after it is read.
        /// </summary>
        public struct MatchInfo
        {
            public uint P1Crouches;
            public uint P1Jumps;
            public uint P1WalksForward;
            public uint P1WalksBackward;
            public uint P1DashesForward;
            public uint P1DashesBackward;
            public uint P1Taunts;
            public uint P1QuickStands;
            public uint P1DelayedWakeups;
            public uint P1KnockDowns;
            public uint P1KnockedDown;
            public uint P1Stuns;
            public uint P1Stunned;
            public uint P1MovesBlocked;
            public uint P1ThrowsTeched;
            public uint P1NormalAttacks;
            public uint P1SpecialAttacks;
            public uint P1EXAttacks;
            public uint P1Supers;
            public uint P1Ultras;
            public uint P1Throws;
            public uint P1FocusAttacks;
            public uint P1NormalsConnected;
            public uint P1SpecialsConnected;
            public uint P1EXAttacksConnected;
            public uint P1SupersConnected;
            public uint P1UltrasConnected;
            public uint P1ThrowsConnected;
            public uint P1FocusAttacksConnected;
            public uint P1TotalTechs;
            public uint P1FirstAttacks;
            public uint P1CounterHits;
            public uint P1Reversals;
            public uint P1RoundsWon;
            public uint P1WinsByVictory;
            public uint P1WinsByPerfect;
            public uint P1WinsByCheap;
            public uint P1WinsByTimeout;
            public uint P1WinsBySuper;
            public uint P1WinsByUltra;
            public uint P1WinsByDraw;
            public uint P1TotalWins;
            public uint P1ConsecutiveWins;
            public RoundWinLetterEnum P1Round1WinLetter;
            public RoundWinLetterEnum P1Round2WinLetter;
            public RoundWinLetterEnum P1Round3WinLetter;
            public RoundWinLetterEnum P1Round4WinLetter;
            public uint P1Unknown1;
            public uint P1Unknown3;
            public uint P1Unknown4;
            public uint P1Unknown5;
            public uint P1Unknown6;
            public uint P1Unknown7;
            public uint P1Unknown8;
            public uint P1Unknown9;
            public uint P1Unknown10;
            public uint P1Unknown11;
            public uint P1Unknown12;
            public uint P2Crouches;
            public uint P2Jumps;
            public uint P2WalksForward;
            public uint P2WalksBackward;
            public uint P2DashesForward;
            public uint P2DashesBackward;
            public uint P2Taunts;
            public uint P2QuickStands;
            public uint P2DelayedWakeups;
            public uint P2MovesBlocked;
            public uint P2ThrowsTeched;
            public uint P2NormalAttacks;
            public uint P2SpecialAttacks;
            public uint P2EXAttacks;
            public uint P2Supers;
            public uint P2Ultras;
            public uint P2Throws;
            public uint P2FocusAttacks;
            public uint P2NormalsConnected;
            public uint P2SpecialsConnected;
            public uint P2EXAttacksConnected;
            public uint P2SupersConnected;
            public uint P2UltrasConnected;
            public uint P2ThrowsConnected;
            public uint P2FocusAttacksConnected;
            public uint P2FirstAttacks;
            public uint P2TotalTechs;
            public uint P2CounterHits;
            public uint P2Reversals;
            public uint P2KnockDowns;
            public uint P2KnockedDown;
            public uint P2Stuns;
            public uint P2Stunned;
            public uint P2RoundsWon;
            public uint P2WinsByVictory;
            public uint P2WinsByPerfect;
            public uint P2WinsByCheap;
            public uint P2WinsByTimeout;
            public uint P2WinsBySuper;
            public uint P2WinsByUltra;
            public uint P2WinsByDraw;
            public uint P2TotalWins;
            public uint P2ConsecutiveWins;
            public RoundWinLetterEnum P2Round1WinLetter;
            public RoundWinLetterEnum P2Round2WinLetter;
            public RoundWinLetterEnum P2Round3WinLetter;
            public RoundWinLetterEnum P2Round4WinLetter;
            public uint P2Unknown1;
            public uint P2Unknown3;
            public uint P2Unknown4;
            public uint P2Unknown5;
            public uint P2Unknown6;
            public uint P2Unknown7;
            public uint P2Unknown8;
            public uint P2Unknown9;
            public uint P2Unknown10;
            public uint P2Unknown11;
            public uint P2Unknown12;
            /// <summary>
            /// CurrentRound and MatchRounds come last, read from bytes 1072 and 1076 of the block.
            /// </summary>
            public uint CurrentRound;
            public uint MatchRounds;
        }

        /// <summary>
        /// The bit layout written by SendInput, where flags combine with |: Down | LightPunch is 2
        /// + 16 = 18. Punch and kick bits are not in sequence, with HeavyPunch at 1 &lt;&lt; 10 and
        /// HeavyKick at 1 &lt;&lt; 11, above the medium bits at 5 and 7.
        /// </summary>
        [Flags]
        public enum InputEnum : uint
        {
            None = 0,
            Up = 1 << 0,
            Down = 1 << 1,
            Left = 1 << 2,
            Right = 1 << 3,
            LightPunch = 1 << 4,
            MediumPunch = 1 << 5,
            HeavyPunch = 1 << 10,
            LightKick = 1 << 6,
            MediumKick = 1 << 7,
            HeavyKick = 1 << 11,
            Start = 1 << 12,
            Select = 1 << 13,
            Reload = 1 << 17,
            Memory = 1 << 18,
        }

        /// <summary>
        /// The bit layout read by GetInputFromInputViewer differs from InputEnum: Up is 1 &lt;&lt;
        /// 1 here but 1 &lt;&lt; 0 there, so values must not be cast between the two enums.
        /// </summary>
        [Flags]
        public enum InputViewerEnum : uint
        {
            None = 0,
            Up = 1 << 1,
            Down = 1 << 2,
            Left = 1 << 3,
            Right = 1 << 4,
            LightPunch = 1 << 6,
            MediumPunch = 1 << 7,
            HeavyPunch = 1 << 8,
            LightKick = 1 << 9,
            MediumKick = 1 << 10,
            HeavyKick = 1 << 11,
        }

        /// <summary>
        /// Reads 0x500 (1280) bytes through the pointer at BaseAddress + 0x6A0EC4 and decodes fixed
        /// offsets. The largest, MatchRounds at 1076, ends at byte 1080, inside the block.
        /// </summary>
        public MatchInfo GetMatchInfo()
        {
            byte[] bytes = ReadArrayOfBytes(BaseAddress + 0x6A0EC4, new int[] { 0x0 }, 0x500);
            // Most player 2 fields sit 448 bytes after their player 1 counterpart, such as
            // Crouches at 172 and 620 and round letters at 20 and 468. The wins-by block differs,
            // with player 2 starting at 372, 28 bytes after player 1's 344.
            return new MatchInfo
            {
                P1Crouches = BitConverter.ToUInt32(bytes, 172),
                P1Jumps = BitConverter.ToUInt32(bytes, 176),
                P1WalksForward = BitConverter.ToUInt32(bytes, 180),
                P1WalksBackward = BitConverter.ToUInt32(bytes, 184),
                P1DashesForward = BitConverter.ToUInt32(bytes, 188),
                P1DashesBackward = BitConverter.ToUInt32(bytes, 192),
                P1QuickStands = BitConverter.ToUInt32(bytes, 204),
                P1DelayedWakeups = BitConverter.ToUInt32(bytes, 456),
                P1Taunts = BitConverter.ToUInt32(bytes, 240),
                P1KnockDowns = BitConverter.ToUInt32(bytes, 328),
                P1KnockedDown = BitConverter.ToUInt32(bytes, 324),
                P1Stunned = BitConverter.ToUInt32(bytes, 332),
                P1Stuns = BitConverter.ToUInt32(bytes, 336),
                P1MovesBlocked = BitConverter.ToUInt32(bytes, 196),
                P1TotalTechs = BitConverter.ToUInt32(bytes, 440),
                P1ThrowsTeched = BitConverter.ToUInt32(bytes, 208),
                P1NormalAttacks = BitConverter.ToUInt32(bytes, 212),
                P1SpecialAttacks = BitConverter.ToUInt32(bytes, 216),
                P1EXAttacks = BitConverter.ToUInt32(bytes, 0xdc),
                P1Supers = BitConverter.ToUInt32(bytes, 224),
                P1Ultras = BitConverter.ToUInt32(bytes, 228),
                P1Throws = BitConverter.ToUInt32(bytes, 232),
                P1FocusAttacks = BitConverter.ToUInt32(bytes, 236),
                P1NormalsConnected = BitConverter.ToUInt32(bytes, 248),
                P1SpecialsConnected = BitConverter.ToUInt32(bytes, 252),
                P1EXAttacksConnected = BitConverter.ToUInt32(bytes, 256),
                P1SupersConnected = BitConverter.ToUInt32(bytes, 260),
                P1UltrasConnected = BitConverter.ToUInt32(bytes, 264),
                P1ThrowsConnected = BitConverter.ToUInt32(bytes, 268),
                P1FocusAttacksConnected = BitConverter.ToUInt32(bytes, 272),
                P1FirstAttacks = BitConverter.ToUInt32(bytes, 312),
                P1CounterHits = BitConverter.ToUInt32(bytes, 316),
                P1Reversals = BitConverter.ToUInt32(bytes, 320),
                P1Round1WinLetter = (RoundWinLetterEnum)BitConverter.ToUInt32(bytes, 20),
                P1Round2WinLetter = (RoundWinLetterEnum)BitConverter.ToUInt32(bytes, 24),
                P1Round3WinLetter = (RoundWinLetterEnum)BitConverter.ToUInt32(bytes, 28),
                P1Round4WinLetter = (RoundWinLetterEnum)BitConverter.ToUInt32(bytes, 32),
                P1WinsByVictory = BitConverter.ToUInt32(bytes, 344),
                P1WinsByDraw = BitConverter.ToUInt32(bytes, 348),
                P1WinsBySuper = BitConverter.ToUInt32(bytes, 352),
                P1WinsByUltra = BitConverter.ToUInt32(bytes, 356),
                P1WinsByCheap = BitConverter.ToUInt32(bytes, 360),
                P1WinsByPerfect = BitConverter.ToUInt32(bytes, 364),
                P1WinsByTimeout = BitConverter.ToUInt32(bytes, 368),
                P1TotalWins = BitConverter.ToUInt32(bytes, 404),
                P1ConsecutiveWins = BitConverter.ToUInt32(bytes, 64),
                P1RoundsWon = BitConverter.ToUInt32(bytes, 48),
                P1Unknown1 = BitConverter.ToUInt32(bytes, 200),
                P1Unknown3 = BitConverter.ToUInt32(bytes, 244),
                P1Unknown4 = BitConverter.ToUInt32(bytes, 276),
                P1Unknown5 = BitConverter.ToUInt32(bytes, 280),
                P1Unknown6 = BitConverter.ToUInt32(bytes, 284),
                P1Unknown7 = BitConverter.ToUInt32(bytes, 288),
                P1Unknown8 = BitConverter.ToUInt32(bytes, 292),
                P1Unknown9 = BitConverter.ToUInt32(bytes, 296),
                P1Unknown10 = BitConverter.ToUInt32(bytes, 300),
                P1Unknown11 = BitConverter.ToUInt32(bytes, 304),
                P1Unknown12 = BitConverter.ToUInt32(bytes, 308),


                P2Crouches = BitConverter.ToUInt32(bytes, 620),
                P2Jumps = BitConverter.ToUInt32(bytes, 624),
                P2WalksForward = BitConverter.ToUInt32(bytes, 628),
                P2WalksBackward = BitConverter.ToUInt32(bytes, 632),
                P2DashesForward = BitConverter.ToUInt32(bytes, 636),
                P2DashesBackward = BitConverter.ToUInt32(bytes, 640),
                P2QuickStands = BitConverter.ToUInt32(bytes, 652),
                P2DelayedWakeups = BitConverter.ToUInt32(bytes, 904),
                P2Taunts = BitConverter.ToUInt32(bytes, 688),
                P2KnockedDown = BitConverter.ToUInt32(bytes, 772),
                P2KnockDowns = BitConverter.ToUInt32(bytes, 776),
                P2Stunned = BitConverter.ToUInt32(bytes, 780),
                P2Stuns = BitConverter.ToUInt32(bytes, 784),
                P2MovesBlocked = BitConverter.ToUInt32(bytes, 644),
                P2TotalTechs = BitConverter.ToUInt32(bytes, 888),
                P2ThrowsTeched = BitConverter.ToUInt32(bytes, 656),
                P2NormalAttacks = BitConverter.ToUInt32(bytes, 660),
                P2SpecialAttacks = BitConverter.ToUInt32(bytes, 664),
                P2EXAttacks = BitConverter.ToUInt32(bytes, 668),
                P2Supers = BitConverter.ToUInt32(bytes, 672),
                P2Ultras = BitConverter.ToUInt32(bytes, 676),
                P2Throws = BitConverter.ToUInt32(bytes, 680),
                P2FocusAttacks = BitConverter.ToUInt32(bytes, 684),
                P2NormalsConnected = BitConverter.ToUInt32(bytes, 696),
                P2SpecialsConnected = BitConverter.ToUInt32(bytes, 700),
                P2EXAttacksConnected = BitConverter.ToUInt32(bytes, 704),
                P2SupersConnected = BitConverter.ToUInt32(bytes, 708),
                P2UltrasConnected = BitConverter.ToUInt32(bytes, 712),
                P2ThrowsConnected = BitConverter.ToUInt32(bytes, 716),
                P2FocusAttacksConnected = BitConverter.ToUInt32(bytes, 720),
                P2FirstAttacks = BitConverter.ToUInt32(bytes, 760),
                P2CounterHits = BitConverter.ToUInt32(bytes, 764),
                P2Reversals = BitConverter.ToUInt32(bytes, 768),
                P2Round1WinLetter = (RoundWinLetterEnum)BitConverter.ToUInt32(bytes, 468),
                P2Round2WinLetter = (RoundWinLetterEnum)BitConverter.ToUInt32(bytes, 472),
                P2Round3WinLetter = (RoundWinLetterEnum)BitConverter.ToUInt32(bytes, 476),
                P2Round4WinLetter = (RoundWinLetterEnum)BitConverter.ToUInt32(bytes, 480),
                P2WinsByVictory = BitConverter.ToUInt32(bytes, 372),
                P2WinsByDraw = BitConverter.ToUInt32(bytes, 376),
                P2WinsBySuper = BitConverter.ToUInt32(bytes, 380),
                P2WinsByUltra = BitConverter.ToUInt32(bytes, 384),
                P2WinsByCheap = BitConverter.ToUInt32(bytes, 388),
                P2WinsByPerfect = BitConverter.ToUInt32(bytes, 392),
                P2WinsByTimeout = BitConverter.ToUInt32(bytes, 396),
                P2TotalWins = BitConverter.ToUInt32(bytes, 852),
                P2ConsecutiveWins = BitConverter.ToUInt32(bytes, 512),
                P2RoundsWon = BitConverter.ToUInt32(bytes, 496),
                P2Unknown1 = BitConverter.ToUInt32(bytes, 648),
                P2Unknown3 = BitConverter.ToUInt32(bytes, 692),
                P2Unknown4 = BitConverter.ToUInt32(bytes, 724),
                P2Unknown5 = BitConverter.ToUInt32(bytes, 728),
                P2Unknown6 = BitConverter.ToUInt32(bytes, 732),
                P2Unknown7 = BitConverter.ToUInt32(bytes, 736),
                P2Unknown8 = BitConverter.ToUInt32(bytes, 740),
                P2Unknown9 = BitConverter.ToUInt32(bytes, 744),
                P2Unknown10 = BitConverter.ToUInt32(bytes, 748),
                P2Unknown11 = BitConverter.ToUInt32(bytes, 752),
                P2Unknown12 = BitConverter.ToUInt32(bytes, 756),
                CurrentRound = BitConverter.ToUInt32(bytes, 1072),
                MatchRounds = BitConverter.ToUInt32(bytes, 1076)
            };
        }
        #endregion General

        #endregion Methods
    }
}
