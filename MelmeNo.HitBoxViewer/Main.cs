/*
 * Runs inside the game process: Run hooks the Direct3D 9 Present call and then polls the shared
 * interface until it reports inactive. Each hooked Present draws a logo, reads the enabled
 * features and the user's speed, sets the view and projection from the game camera, and queues one
 * processor model per enabled box type and player on the thread pool. Those models fill static
 * concurrent lists of boxes and triangles; once all their done events are set, the boxes are drawn
 * in Priority order, then the triangles, then the optional player statistics, and the frame is
 * presented.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EasyHook;
using MelmeNo.Common.Utilities;
using MelmeNo.HitBoxViewer.Models;
using MelmeNo.HitBoxViewer.Models.Structs;
using MelmeNo.HitBoxViewer.Utilities;
using MelmeNo.Injector.Remotes;
using SlimDX;
using SlimDX.Direct3D9;

namespace MelmeNo.HitBoxViewer
{
	public class Main : IEntryPoint
	{
		/// <summary>
		/// White at an alpha of 170 out of 255, so overlay text stays partly see-through over the
		/// game.
		/// </summary>
		private static readonly Color TextColor = Color.FromArgb(170, 255, 255, 255);

		/// <summary>
		/// Set once in InitializeDevice as viewport height / 48, and also used as the unit for
		/// placing the stats text.
		/// </summary>
		private int _fontSize;
		private bool _hurtBoxes;
		private bool _opened;
		private bool _strikeBoxes;
		private bool _throwBoxes;
		private bool _projectileBoxes;
		private bool _proximityBoxes;
		private bool _pushBoxes;
		private bool _debugData;
		private bool _chargeIndicators;
		private bool _positionBoxes;

		/// <summary>
		/// Last speed value this class wrote to the game, compared each frame with what the game
		/// reports.
		/// </summary>
		private int _animationSpeed;
		/// <summary>
		/// Threshold for treating the user's speed as changed; differences at or below it are
		/// ignored.
		/// </summary>
		private const double Tolerance = 0.0001f;
		/// <summary>
		/// Last user speed applied; it starts at 0, so any nonzero user speed is applied on the
		/// first processed frame.
		/// </summary>
		private double _speed;

		/// <summary>
		/// Keeps the game's speed at the user's factor; both branches record what they wrote in
		/// _animationSpeed so the next frame can tell a change made by the game from its own write.
		/// </summary>
		private void ProcessGameSpeed()
		{
			var currentSpeed = _sf4Memory.GetSpeed();
			var newSpeed = _sharedInterface.Speed;
			int gameSpeed;

			if (_animationSpeed != currentSpeed)
			{
				// The game's new value is scaled by the user factor: the game writing 65536 with a
				// factor of 0.5 gives 32768.
				gameSpeed = (int)(currentSpeed * newSpeed);
				_sharedInterface.WriteLine($"Speed change by the game to {currentSpeed}\nForcing it back to {gameSpeed}");
				_sf4Memory.SetSpeed(gameSpeed);
				_animationSpeed = gameSpeed;
			}
			if (Math.Abs(_speed - newSpeed) > Tolerance)
			{
				_speed = newSpeed;
				// A user change overrides with 65536 × factor, so 1.0 gives 65536 and 0.75 gives
				// 49152.
				gameSpeed = (int)(65536 * newSpeed);
				_sharedInterface.WriteLine($"Speed change by user to {gameSpeed}");
				_sf4Memory.SetSpeed(gameSpeed);
				_animationSpeed = gameSpeed;
			}
		}

		/// <summary>
		/// Queues a model's ThreadPoolCallback on the thread pool with state 0 and returns at once,
		/// so Parallel.ForEach only spreads the queuing; the wait for the work itself is the
		/// WaitAll in PresentHook.
		/// </summary>
		private static readonly Action<BaseProcessorModel> processor = model => ThreadPool.QueueUserWorkItem(model.ThreadPoolCallback, 0);
		/// <summary>
		/// Orders boxes by ascending Priority; List.Sort is not stable, so boxes that share a
		/// Priority may swap order between frames.
		/// </summary>
		private static readonly Comparison<BoxData> comparison = (one, two) => one.Priority.CompareTo(two.Priority);

		/// <summary>
		/// Maps the ten strings of one player's entry, in fixed positions 0 to 9, onto the fields;
		/// an array shorter than ten throws IndexOutOfRangeException.
		/// </summary>
		private void ProcessPlayerInfo(string[] info, out PlayerInformation playerInformation)
		{
			playerInformation.Health = info[0];
			playerInformation.Stun = info[1];
			playerInformation.Ex = info[2];
			playerInformation.Ultra = info[3];
			playerInformation.PosX = info[4];
			playerInformation.PosY = info[5];
			playerInformation.ScriptNumber = info[6];
			playerInformation.ScriptFrameNumber = info[7];
			playerInformation.InterruptFrame = info[8];
			playerInformation.CharacterName = info[9];
		}

		/// <summary>
		/// Draws the game mode, lobby details and Steam 64-bit IDs, each player's input and every
		/// public field of MatchInfo into a fresh sprite.
		/// </summary>
		private void ProcessDebugData(Device device)
		{
			_sprite = new Sprite(_device);
			_sprite.Begin(SpriteFlags.AlphaBlend);
			var width = device.Viewport.Width;
			var height = device.Viewport.Height;

			var gameModeEnum = _sf4Memory.GetGameMode();
			var hostId = _sf4Memory.GetLobbyOwnerSteam64Id();
			var steamId = _sf4Memory.GetCurrentUserSteam64Id();
			var playersInLobby = _sf4Memory.GetNumberOfPlayersInLobby();
			// width / 20 * 9 divides first with integers, so a width of 1366 gives 68 * 9 = 612.
			_font.DrawString(_sprite, $"GameMode: {gameModeEnum}", width / 20 * 9, 30, TextColor);
			_font.DrawString(_sprite, $"CurrentUser: {steamId}", width / 20 * 9, 50, TextColor);
			_font.DrawString(_sprite, $"LobbyOwner: {hostId}", width / 20 * 9, 70, TextColor);
			_font.DrawString(_sprite, $"Players in lobby: {playersInLobby}", width / 20 * 9, 90, TextColor);
			if (gameModeEnum == SF4Memory.GameModeEnum.Ranked || gameModeEnum == SF4Memory.GameModeEnum.Endless)
			{
				var playersInLobbySteamIds = _sf4Memory.GetLobbySteam64IDs();
				// Lobby IDs are listed only in Ranked or Endless mode and only when the call
				// returns an array, one line every 20 pixels from y = 110.
				if (playersInLobbySteamIds != null)
					for (var i = 0; i < playersInLobbySteamIds.Length; i++)
						_font.DrawString(_sprite, $"Player {i}: {playersInLobbySteamIds[i]}", width / 20 * 9, 110 + (i * 20), TextColor);
			}

			// After frame 10 it also shows both players' inputs, turns manual input off and sends
			// one randomly chosen InputEnum value to both players on every call.
			if (_frameNumber > 10)
			{
				var player1 = _sf4Memory.GetInputFromInputViewer(1);
				var player2 = _sf4Memory.GetInputFromInputViewer(2);
				_font.DrawString(_sprite, player1.ToString(), _fontSize, height / _fontSize * 9, TextColor);
				_font.DrawString(_sprite, player2.ToString(), width - _fontSize * 13, height / _fontSize * 9, TextColor);
				_sf4Memory.SetManualInput(false);
				var random = new Random();
				var vals = Enum.GetValues(typeof(SF4Memory.InputEnum));
				var input = (SF4Memory.InputEnum) vals.GetValue(random.Next(vals.Length));
				_sf4Memory.SendInput(input, 1);
				_sf4Memory.SendInput(input, 2);
			}

			var info = _sf4Memory.GetMatchInfo();

			var offset = 120;
			var columnOffset = 300;
			// Fields go down in 20-pixel steps from y = 120; past height - 140 a new column starts
			// 450 pixels to the right. At a height of 720 that is after y = 580, so 24 fields fit
			// per column.
			foreach (var field in typeof(SF4Memory.MatchInfo).GetFields())
			{
				_font.DrawString(_sprite, $"{field.Name} = {field.GetValue(info)}", columnOffset, offset, TextColor);
				offset += 20;
				if (offset > (height - 140))
				{
					offset = 120;
					columnOffset += 450;
				}
			}

			_sprite.End();
			_sprite.Dispose();
		}

		/// <summary>
		/// Draws both players' stat blocks, the combo counter, the distance and the frame counter;
		/// any exception is written to the shared interface instead of escaping into the game's
		/// Present call.
		/// </summary>
		private void ProcessInformation(Device device)
		{
			try
			{
				_sprite = new Sprite(_device);
				_sprite.Begin(SpriteFlags.AlphaBlend);
				// Entries 0 and 1 hold each player's ten fields; entry 2 holds the combo counter,
				// frame counter and distance in that order.
				var dataStrings = _sf4Memory.GetAllPlayerInfo();
				var width = device.Viewport.Width;
				var height = device.Viewport.Height;

				ProcessPlayerInfo(dataStrings[0], out var playerOneInfo);
				ProcessPlayerInfo(dataStrings[1], out var playerTwoInfo);

				var comboCounter = dataStrings[2][0];
				var frameCounter = dataStrings[2][1];
				var distance = dataStrings[2][2];


				// Names are read once and kept; at frame 10 or below they are cleared, so they are
				// read again once the count passes 10.
				if (_frameNumber > 10)
				{
					if (string.IsNullOrEmpty(_playerOneName))
						_playerOneName = playerOneInfo.CharacterName;
					if (string.IsNullOrEmpty(_playerTwoName))
						_playerTwoName = playerTwoInfo.CharacterName;
					// InterruptFrame strings must parse as unsigned integers; otherwise Convert
					// throws and the catch logs the message.
					var playerOneEnd = Convert.ToUInt32(playerOneInfo.InterruptFrame);
					var playerTwoEnd = Convert.ToUInt32(playerTwoInfo.InterruptFrame);

					// Subtracting min from max keeps the uint result non-negative. For example, if
					// player 1 ends at 5 and player 2 at 8, the advantage is 3, shown as +3 for
					// player 1, who ends first, and -3 for player 2; equal values show 0 for both.
					var min = Math.Min(playerOneEnd, playerTwoEnd);
					var max = Math.Max(playerOneEnd, playerTwoEnd);
					var advantage = Convert.ToInt32(max - min);
					var stringBuilderOne = new StringBuilder();
					stringBuilderOne.AppendLine($"-{_playerOneName}'s STATS-");
					stringBuilderOne.AppendLine($"[{playerOneInfo.PosX},{playerOneInfo.PosY}]");
					stringBuilderOne.AppendLine($"HP    : {playerOneInfo.Health}");
					stringBuilderOne.AppendLine($"STUN  : {playerOneInfo.Stun}");
					stringBuilderOne.AppendLine($"EX    : {playerOneInfo.Ex}");
					stringBuilderOne.AppendLine($"ULTRA : {playerOneInfo.Ultra}");
					stringBuilderOne.AppendLine($"ANIM  : {playerOneInfo.ScriptNumber} ({playerOneInfo.ScriptFrameNumber})");
					stringBuilderOne.AppendLine($"INTRPT: {playerOneInfo.InterruptFrame}");

					var stringBuilderTwo = new StringBuilder();
					stringBuilderTwo.AppendLine($"-{_playerTwoName}'s STATS-");
					stringBuilderTwo.AppendLine($"[{playerTwoInfo.PosX},{playerTwoInfo.PosY}]");
					stringBuilderTwo.AppendLine($"HP    : {playerTwoInfo.Health}");
					stringBuilderTwo.AppendLine($"STUN  : {playerTwoInfo.Stun}");
					stringBuilderTwo.AppendLine($"EX    : {playerTwoInfo.Ex}");
					stringBuilderTwo.AppendLine($"ULTRA : {playerTwoInfo.Ultra}");
					stringBuilderTwo.AppendLine($"ANIM  : {playerTwoInfo.ScriptNumber} ({playerTwoInfo.ScriptFrameNumber})");
					stringBuilderTwo.AppendLine($"INTRPT: {playerTwoInfo.InterruptFrame}");

					stringBuilderOne.AppendLine($"ADV   : {(playerOneEnd < playerTwoEnd ? advantage : -1 * advantage)}");
					stringBuilderTwo.AppendLine($"ADV   : {(playerOneEnd > playerTwoEnd ? advantage : -1 * advantage)}");

					// Both blocks start at y = height / _fontSize * 10 with integer division: a
					// height of 1080 gives a font size of 22, then 49 * 10 = 490. Player 2's block
					// starts 13 font sizes from the right edge.
					_font.DrawString(_sprite, stringBuilderOne.ToString(), _fontSize, height / _fontSize * 10, TextColor);
					_font.DrawString(_sprite, stringBuilderTwo.ToString(), width - _fontSize * 13, height / _fontSize * 10, TextColor);

					_font.DrawString(_sprite, $"Combo Counter: {comboCounter}", width / 20 * 9, 30, TextColor);
					_font.DrawString(_sprite, $"Distance: {distance}", width / 20 * 8, height / 20 * 18, TextColor);
					_font.DrawString(_sprite, $"Frame Counter: {frameCounter}", width / 20 * 8, height / 20 * 19, TextColor);

				}
				else
				{
					_playerOneName = string.Empty;
					_playerTwoName = string.Empty;
				}

				_sprite.End();
				_sprite.Dispose();
			}
			catch (Exception exception)
			{
				_sprite?.Dispose();
				_sharedInterface.WriteLine(exception.Message);
			}
		}

		/// <summary>
		/// Wraps the device pointer the game passed to Present only once, then sizes the font from
		/// its viewport and loads the logo from Resources\Images beside this assembly.
		/// </summary>
		private void InitializeDevice(IntPtr direct3DDevice)
		{
			if (_device != null)
				return;
			_device = Device.FromPointer(direct3DDevice);
			_sharedInterface.WriteLine("Device created.");
			_fontSize = _device.Viewport.Height / 48;
			_sharedInterface.WriteLine($"Font size set to {_fontSize}");
			_font = new SlimDX.Direct3D9.Font(_device, new System.Drawing.Font("Consolas", _fontSize));
			_melmeNoTexture = Texture.FromFile(_device, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Resources\Images\MelmeNo.png");
		}

		/// <summary>
		/// Runs in place of Present: the first call sets up game memory and binds the device, and
		/// every call draws the logo, then the overlay once the frame count allows it, and
		/// presents.
		/// </summary>
		private unsafe int PresentHook(IntPtr direct3DDevice, Rectangle* pSourceRect, Rectangle* pDestRect, IntPtr windowOverride, IntPtr region)
		{
			if (!_opened)
			{
				// This runs on the first call only, because _opened stays true afterwards.
				_sf4Memory.InitializeMemory();
				_sharedInterface.WriteLine("Street Fighter 4 Process hooked.");
				_opened = true;
				InitializeDevice(direct3DDevice);
				Thread.Sleep(100);
			}

			_frameNumber = _sf4Memory.GetFrameCount();


			// The logo scales with viewport height: at 1080 that is 0.24 across and about 0.31
			// down.
			DrawTexture((Texture)_melmeNoTexture, new Vector3(0, 0, 0), new Vector3(0, 0, 0), Color.White, Matrix.Scaling(_device.Viewport.Height / 4500f, _device.Viewport.Height / 3500f, 1f));
			// Below frame 10 only the logo is drawn and the frame is presented at once, with no
			// features, speed or boxes processed.
			if (_frameNumber < 10)
				return _device.Present().Code;

			// The shared interface fills the array, and the code reads fixed indices 0 to 9, so it
			// needs at least ten entries. Index 7 sets _active, which the Run loop also rewrites
			// from the interface.
			_sharedInterface.GetEnabledFeatures(out var features);
			_hurtBoxes = features[0];
			_strikeBoxes = features[1];
			_projectileBoxes = features[2];
			_throwBoxes = features[3];
			_proximityBoxes = features[4];
			_pushBoxes = features[5];
			_debugData = features[6];
			_active = features[7];
			_chargeIndicators = features[8];
			_positionBoxes = features[9];

			ProcessGameSpeed();

			// Alpha blending lets the semi-transparent box colors show the game through; with
			// culling off, shapes appear whichever way their corners wind.
			_device.SetRenderState(RenderState.AlphaBlendEnable, true);
			_device.SetRenderState(RenderState.CullMode, Cull.None);

			var cameraInformation = _sf4Memory.GetCameraInfo();

			var cameraPosition = new Vector3
			{
				X = cameraInformation.PositionX,
				Y = cameraInformation.PositionY,
				Z = cameraInformation.PositionZ,
			};

			var cameraTarget = new Vector3
			{
				X = cameraInformation.TargetX,
				Y = cameraInformation.TargetY,
				Z = cameraInformation.TargetZ,
			};

			_device.SetRenderState(RenderState.Lighting, false);
			// The view follows the game camera with Y up; the projection takes two GetTransform
			// values as the view volume's width and height, with near 0.1 and far 100, so the
			// boxes line up with the game's 3D scene.
			_device.SetTransform(TransformState.View, Matrix.LookAtLH(cameraPosition, cameraTarget, new Vector3(0f, 1.0f, 0f)));

			var transformInFloat = _sf4Memory.GetTransform();
			_device.SetTransform(TransformState.Projection, Matrix.PerspectiveLH(transformInFloat[0], transformInFloat[1], 0.1f, 100f));

			var listOfProcessorModel = new List<BaseProcessorModel>();

			// The lists are static and shared by all models; they are replaced here before any
			// model is queued, so each frame starts empty.
			BaseProcessorModel.BoxDataList = new ConcurrentBag<BoxData>();
			BaseProcessorModel.TriangleDataList = new ConcurrentBag<TriangleData>();

			// Each enabled feature adds one model per player, except the charge indicators, which
			// get a single model given the camera target and the viewport size.
			if (_positionBoxes)
			{
				listOfProcessorModel.Add(new PositionBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 1));
				listOfProcessorModel.Add(new PositionBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 2));
			}
			if (_strikeBoxes)
			{
				listOfProcessorModel.Add(new HitBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 1));
				listOfProcessorModel.Add(new HitBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 2));
				listOfProcessorModel.Add(new MiscellaneousBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 1));
				listOfProcessorModel.Add(new MiscellaneousBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 2));
			}

			if (_throwBoxes)
			{
				listOfProcessorModel.Add(new ThrowBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 1));
				listOfProcessorModel.Add(new ThrowBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 2));
			}

			if (_projectileBoxes)
			{
				listOfProcessorModel.Add(new ProjectileBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 1));
				listOfProcessorModel.Add(new ProjectileBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 2));
			}
			if (_chargeIndicators)
			{
				listOfProcessorModel.Add(new ChargeIndicatorProcessorModel(_sf4Memory, new ManualResetEvent(false), cameraInformation.TargetX, cameraInformation.TargetY, _device.Viewport.Height, _device.Viewport.Width));
			}
			if (_proximityBoxes)
			{
				listOfProcessorModel.Add(new ProximityBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 1));
				listOfProcessorModel.Add(new ProximityBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 2));
				listOfProcessorModel.Add(new ProjectileProximityBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 1));
				listOfProcessorModel.Add(new ProjectileProximityBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 2));


			}
			// One HurtBoxProcessorModel per player serves both hurt and push boxes and receives
			// both flags.
			if (_pushBoxes || _hurtBoxes)
			{
				listOfProcessorModel.Add(new HurtBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 1, _hurtBoxes, _pushBoxes));
				listOfProcessorModel.Add(new HurtBoxProcessorModel(_sf4Memory, new ManualResetEvent(false), 2, _hurtBoxes, _pushBoxes));

			}

			// With nothing enabled, no boxes are drawn and the statistics are skipped too, because
			// ProcessInformation runs only inside this branch.
			if (listOfProcessorModel.Any())
			{
				// At most 17 models are created, which stays within the 64-handle limit of
				// WaitHandle.WaitAll.
				var waitHandlers = new WaitHandle[listOfProcessorModel.Count];
				for (var i = 0; i < listOfProcessorModel.Count; i++)
					waitHandlers[i] = listOfProcessorModel[i].DoneEvent;

				Parallel.ForEach(listOfProcessorModel, processor);
				// Blocks the render thread until every model's DoneEvent is set, so the lists are
				// complete before they are read.
				WaitHandle.WaitAll(waitHandlers);
				foreach (var waitHandler in waitHandlers)
					waitHandler.Dispose();
				var listOfData = BaseProcessorModel.BoxDataList.ToList();
				listOfData.Sort(comparison);

				foreach (var data in listOfData)
				{
					// Fill chooses DrawBox; otherwise DrawQuad gets the same four corners A to D.
					if (data.Fill)
						HitBoxViewerDrawingUtilities.DrawBox(data.BoxPoints.A, data.BoxPoints.B, data.BoxPoints.C, data.BoxPoints.D, data.Color, _device);
					else
						HitBoxViewerDrawingUtilities.DrawQuad(data.BoxPoints.A, data.BoxPoints.B, data.BoxPoints.C, data.BoxPoints.D, data.Color, _device);
				}

				// Triangles are drawn after all boxes, in the bag's enumeration order, since they
				// are not sorted.
				foreach (var data in BaseProcessorModel.TriangleDataList)
				{
					if (data.Fill)
						HitBoxViewerDrawingUtilities.DrawFilledTriangle(data.TrianglePoints.A, data.TrianglePoints.B, data.TrianglePoints.C, data.Color, _device);
					else
						HitBoxViewerDrawingUtilities.DrawTriangle(data.TrianglePoints.A, data.TrianglePoints.B, data.TrianglePoints.C, data.Color, _device);
				}

				if (_debugData)
					ProcessInformation(_device);
			}

			// A null or empty source rectangle, or a null destination, leads to a plain Present;
			// otherwise the game's rectangles and, when given, its window override are passed on.
			// The region argument is never forwarded.
			if (pSourceRect == null || pDestRect == null || *pSourceRect == Rectangle.Empty)
				return _device.Present().Code;
			// The game's RECTs hold left, top, right and bottom where a Rectangle holds X, Y, width
			// and height.
			var source = Rectangle.FromLTRB(pSourceRect->X, pSourceRect->Y, pSourceRect->Width, pSourceRect->Height);
			var destination = Rectangle.FromLTRB(pDestRect->X, pDestRect->Y, pDestRect->Width, pDestRect->Height);
			return windowOverride != IntPtr.Zero ? 
				_device.Present(source, destination, windowOverride).Code : 
				_device.Present(source, destination).Code;
		}

		/// <summary>
		/// Each call creates, uses and disposes its own sprite and overwrites _sprite, so no sprite
		/// lives across frames.
		/// </summary>
		private void DrawTexture(Texture texture, Vector3 centre, Vector3 position, Color color, Matrix transform)
		{
			_sprite = new Sprite(_device);
			_sprite.Begin(SpriteFlags.AlphaBlend);
			_sprite.Transform = transform;
			_sprite.Draw(texture, centre, position, color);
			_sprite.End();
			_sprite.Dispose();
		}

		/// <summary>
		/// Matches the Direct3D 9 Present signature so EasyHook can route the game's calls to
		/// PresentHook.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
		private unsafe delegate int DPresent(IntPtr direct3DDevice, Rectangle* pSourceRect, Rectangle* pDestRect, IntPtr windowOverride, IntPtr region);

		public unsafe void Run(RemoteHooking.IContext inContext, string inChannelName)
		{
			_sharedInterface.WriteLine($"The hot PID is {inContext.HostPID}, using channel name: {inChannelName}");
			_sf4Memory = new SF4Memory();

			// A throwaway 1×1 hardware device is created only to find Present's address; devices
			// of the same class share that code, so hooking it also catches the game's device.
			var direct3D = new Direct3D();
			var device = new Device(direct3D, 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing | CreateFlags.PureDevice, new PresentParameters
			{
				BackBufferWidth = 1,
				BackBufferHeight = 1
			});

			var ptr = device.ComPointer;
			// Reads the vtable pointer, then the entry 68 bytes in, slot index 17, which holds
			// Present; the 4-byte reads assume a 32-bit process.
			ptr = (IntPtr)Marshal.ReadInt32(ptr);
			ptr += 68;
			ptr = (IntPtr)Marshal.ReadInt32(ptr);
			device.Dispose();
			direct3D.Dispose();
			_presentHooker = LocalHook.Create(ptr, new DPresent(PresentHook), this);
			// An exclusive ACL of {0} names the current thread, so the hook runs on every thread
			// except this one.
			_presentHooker.ThreadACL.SetExclusiveACL(new[] { 0 });
			_sharedInterface.Active = true;
			_active = _sharedInterface.Active;

			// Polls every 500 ms until the shared interface or the enabled features clear _active,
			// then removes the hook.
			while (_active)
			{
				_active = _sharedInterface.Active;
				Thread.Sleep(500);
			}

			_presentHooker.Dispose();
		}


		/// <summary>
		/// EasyHook calls this before Run with the same arguments; it opens the IPC client that
		/// every other method writes through.
		/// </summary>
		public Main(RemoteHooking.IContext inContext, string inChannelName)
		{
			_frameNumber = 0;
			_sharedInterface = RemoteHooking.IpcConnectClient<HitBoxViewerInterface>(inChannelName);
			_sharedInterface.WriteLine("Hit box library successfully injected.");
		}

		private SF4Memory _sf4Memory;

		private EasyHook.LocalHook _presentHooker;
		private SlimDX.Direct3D9.Sprite _sprite;
		private SlimDX.Direct3D9.Font _font;
		private BaseTexture _melmeNoTexture;
		private readonly HitBoxViewerInterface _sharedInterface;

		private bool _active;
		/// <summary>
		/// Frame count read from the game at the start of each Present; below 10 skips the overlay,
		/// and 10 or below skips the stats.
		/// </summary>
		private uint _frameNumber;
		private string _playerOneName;
		private string _playerTwoName;

		private SlimDX.Direct3D9.Device _device;
	}
}
