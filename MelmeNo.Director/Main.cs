using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using EasyHook;
using MelmeNo.Common.Utilities;
using MelmeNo.Injector.Remotes;
using MelmeNo.Remote;
using SlimDX;
using SlimDX.Direct3D9;
using SlimDX.DirectInput;
using Cursor = System.Windows.Forms.Cursor;
using Device = SlimDX.Direct3D9.Device;

namespace MelmeNo.Director
{
	/// <summary>
	/// EasyHook entry point: the constructor connects to the controller and Run installs the hook.
	/// The hook then drives the camera once per presented frame.
	/// </summary>
	public class Main : IEntryPoint
	{
		/// <summary>
		/// Tolerance for float comparisons
		/// </summary>
		private const double Tolerance = 0.0001f;

		/// <summary>
		/// The _director interface.
		/// </summary>
		readonly DirectorInterface _directorInterface;

		/// <summary>
		/// The _active.
		/// </summary>
		private volatile bool _active;

		/// <summary>
		/// The x axis look angle.
		/// </summary>
		float _angleX;

		/// <summary>
		/// The y axis look angle.
		/// </summary>
		float _angleY;

		/// <summary>
		/// The cam roll amount.
		/// </summary>
		float _camRollFollow = 0;

		/// <summary>
		/// The cam zoom amount.
		/// </summary>
		float _camZoomFollow = 1;

		/// <summary>
		/// The _device.
		/// </summary>
		private Device _device;

		/// <summary>
		/// The _direct input.
		/// </summary>
		private DirectInput _directInput;

		/// <summary>
		/// The _director.
		/// </summary>
		private bool _director;

		/// <summary>
		/// The _disable cam shake.
		/// </summary>
		private bool _disableCamShake;

		/// <summary>
		/// Disable the cinematic camera
		/// </summary>
		private bool _disableCinematicCam;

		/// <summary>
		/// The Present hook.
		/// </summary>
		private LocalHook _presentHooker;

		/// <summary>
		/// The camera rot amount for free cam.
		/// </summary>
		float _freeRoll;

		/// <summary>
		/// The zoom amount for free cam.
		/// </summary>
		float _freeZoom = 1;

		/// <summary>
		/// The x axis position for follow cam.
		/// </summary>
		float _xPosFollow = 0;

		/// <summary>
		/// The y axis postition for follow cam.
		/// </summary>
		float _yPosFollow = 0;

		/// <summary>
		/// The z axis position for follow cam.
		/// </summary>
		float _zPosFollow = 0;

		/// <summary>
		/// The x axis position for look-at target for follow cam.
		/// </summary>
		float _xLookAtFollow = 0;

		/// <summary>
		/// The y axis position for look-at target for follow cam.
		/// </summary>
		float _yLookAtFollow = 0;

		/// <summary>
		/// The z axis position for look-at target for follow cam.
		/// </summary>
		float _zLookAtFollow = 0;

		/// <summary>
		/// The _mouse middle button.
		/// </summary>
		private bool _middlemouse;

		/// <summary>
		/// The _mouse.
		/// </summary>
		private Mouse _mouse;

		/// <summary>
		/// The _mouse button 3.
		/// </summary>
		private bool _mouseButton3;

		/// <summary>
		/// The pause from mouse middle button.
		/// </summary>
		private bool _mousePause;

		/// <summary>
		/// Keyboard sensitivity
		/// </summary>
		private float _keyboardSensitivity = 1f;

		/// <summary>
		/// Mouse sensitity
		/// </summary>
		private float _mouseSensitivity = 1f;

		/// <summary>
		/// The no pcam.
		/// </summary>
		private bool _noPcam;

		/// <summary>
		/// The opened.
		/// </summary>
		private bool _opened;

		/// <summary>
		/// The _paused.
		/// </summary>
		private bool _paused;

		/// <summary>
		/// The _sf 4 memory.
		/// </summary>
		private SF4Memory _sf4Memory;

		/// <summary>
		/// The next frame counter (-1).
		/// </summary>
		private int _nextFrameCounter = -1;

		/// <summary>
		/// The pause.
		/// </summary>
		private int _pausecounter = -1;

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="inContext">The in context.</param>
		/// <param name="inChannelName">Name of the in channel.</param>
		public Main(
			RemoteHooking.IContext inContext,
			String inChannelName)
		{
			// EasyHook builds the entry point with the same arguments later passed to Run. The IPC
			// channel must already exist when this runs.
			_directorInterface = RemoteHooking.IpcConnectClient<DirectorInterface>(inChannelName);
			_directorInterface.WriteLine("Dll successfully injected.");
		}

		/// <summary>
		/// The initialize device.
		/// </summary>
		/// <param name="direct3DDevice">The direct 3 d device.</param>
		private void InitializeDevice(IntPtr direct3DDevice)
		{
			// Did we get a device 
			if (_device == null)
			{
				// This only wraps the game's device on the first call. Later frames reuse the same
				// wrapper, DirectInput object and acquired mouse.
				_device = Device.FromPointer(direct3DDevice);
				_directorInterface.WriteLine("Device created.");

				// Initialize direct input
				_directInput = new DirectInput();

				// Initialize mouse
				_mouse = new Mouse(_directInput);
				_mouse.Acquire();
			}
		}

		/// <summary>
		/// The director.
		/// </summary>
		/// <param name="device">
		/// The device.
		/// </param>
		private void Director(Device device)
		{
			// _mouse is created in InitializeDevice, so both hooks call that method before this
			// one.
			var mouseState = _mouse.GetCurrentState();
			uint camMode;
			_directorInterface.GetCamMode(out camMode);

			// The mode number from the controller is cast directly to the enum. A value with no
			// matching case leaves the camera untouched.
			DirectorInterface.CameraTypeEnum selectedCamera = (DirectorInterface.CameraTypeEnum)camMode;

			// Only process Keyboard and Mouse input if the window is currently in focus
			bool isForeground;
			_directorInterface.CheckIfForeground(out isForeground);                       
			if (isForeground)
			{
				var window = GetWindowLocation();

				// Get values from owner
				// The display count is kept at -1 while hidden and 0 while shown, however many frames pass
				if (Cursor.Position.Y > window.Top + 30)
				{
					if (NativeUtilities.ShowCursor(false) < -1)
						NativeUtilities.ShowCursor(true);
					Cursor.Position = new System.Drawing.Point
					{
						X = (int)window.Left + device.Viewport.Width / 2,
						Y = (int)window.Top + device.Viewport.Height / 2
					};
				}
				else
				{
					if (NativeUtilities.ShowCursor(true) > 0)
						NativeUtilities.ShowCursor(false);
				}
			}

			_directorInterface.GetSensitivity(out _keyboardSensitivity, out _mouseSensitivity);

			// If disable cinematic camera has changed
			if (_directorInterface.DisableCinematicCam != _disableCinematicCam)
			{
				_disableCinematicCam = _directorInterface.DisableCinematicCam;
				_sf4Memory.CinematicCamera(!_disableCinematicCam);                                                                                             
			}

			// If disable camera shake has changed
			if (_directorInterface.DisableCamShake != _disableCamShake)
			{
				_disableCamShake = _directorInterface.DisableCamShake;
				_sf4Memory.SetCamShake(!_disableCamShake);                                                                                             
			}

			// Pause
			bool paused, nextFrame;
			_directorInterface.GetPause(out paused, out nextFrame);

			// If pause has changed
			if (paused != _paused)
			{
				_paused = paused;
				_sf4Memory.PauseGame(_paused);

				// SF4 camera lock should be disabled after 2 hits of the pause function
				if (_paused) 
				{
					// The counter reaches 0 later in this same call. The camera lock is then
					// released on the following frame, so it runs on the second call after
					// pausing.
					_pausecounter = 1;
				}
			}

			// NextFrame from UI
			if (nextFrame)
			{
				// Next-frame handling: the game is unpaused and the counter drops to 0 in this
				// same call. On the next frame it is re-paused, so exactly one frame runs.
				_nextFrameCounter = 1;
				_sf4Memory.PauseGame(false);
			}

			// See if next frame counter has started
			if (_nextFrameCounter > 0)
			{
				_nextFrameCounter--;
			}
			else
			{
				// Turn NextFrame functionality on/off if the user presses the next button
				if (_nextFrameCounter == 0)
				{
					// _mousePause is set to true so that the next middle click unpauses instead of
					// pausing again.
					_nextFrameCounter = -1;

					// Reset this flag 
					_mousePause = true;

					_sf4Memory.PauseGame(true);

					// SF4 camera lock should be disabled after 2 hits of the pause function
					_pausecounter = 1;
				}
			}

			// Mouse middle button pause/unpause functionality (only work when the game is focused)
			if (mouseState.IsPressed(2) && _middlemouse == false && isForeground)
			{
				_mousePause = !_mousePause;

				_directorInterface.WriteLine("Pausing/Unpausing. Paused = " + _mousePause);

				_sf4Memory.PauseGame(_mousePause);

				// SF4 camera lock should be disabled after 2 hits of the pause function
				_pausecounter = 1;

				_middlemouse = true;
			}
			else
			{
				if (mouseState.IsPressed(2) == false)
				{
					_middlemouse = false;
				}
			}

			// Mouse button 3 functionality (only work when the game is focused)
			if (mouseState.IsPressed(3) && !_mouseButton3 && isForeground)
			{
				_directorInterface.WriteLine("NextFrame with mouse.");

				_nextFrameCounter = 1;
				_mouseButton3 = true;

				_sf4Memory.PauseGame(false);
			}
			else
			{
				if (mouseState.IsPressed(3) == false)
				{
					_mouseButton3 = false;
				}
			}

			// Need to disable camera lock/cine lock after two hits of the pause function
			if (_pausecounter > 0)
				_pausecounter--;
			else
			{
				if (_pausecounter == 0)
				{
					_sf4Memory.DisableCameraLockOnPause();

					_directorInterface.WriteLine("disabling camera lock");

					_pausecounter = -1;
				}
			}

			// Apply the selected camera mode
			switch (selectedCamera)
			{
				case DirectorInterface.CameraTypeEnum.Free:
					{
						// Free mode ignores all input while the game window is not in the
						// foreground. Follow and Static modes still update.
						if (isForeground)
						{
							// Turn and roll
							if (mouseState.IsPressed(0))
								_freeRoll += 0.01f * _mouseSensitivity;
							else
							{
								if (mouseState.IsPressed(1))
									_freeRoll -= 0.01f * _mouseSensitivity;
							}

							// Zoom
							if (mouseState.Z != 0)
							{
								// Scrolling up lowers zoom. For example, a Z of 120 at sensitivity
								// 1 subtracts 0.01.
								_freeZoom += -(mouseState.Z / 12000.0f) * _mouseSensitivity;
							}

							FreeViewMode(mouseState.X, mouseState.Y);
						}
					}
					break;
				case DirectorInterface.CameraTypeEnum.Follow:
					{
						SetFollowCam(mouseState.X, mouseState.Y);
					}
					break;
				case DirectorInterface.CameraTypeEnum.Static:
					{
						// Set the matrix of cam here
						SetStaticCam();
					}
					break;
			}
		}

		/// <summary>
		/// The follow cam.
		/// </summary>
		/// <param name="mouseX">
		/// The mouse x.
		/// </param>
		/// <param name="mouseY">
		/// The mouse y.
		/// </param>
		private void SetFollowCam(float mouseX, float mouseY)
		{
			// Get positions
			float p1X = _sf4Memory.GetPlayerPositionX(1);
			float p2X = _sf4Memory.GetPlayerPositionX(2);
			float p1Y = _sf4Memory.GetPlayerPositionY(1);
			float p2Y = _sf4Memory.GetPlayerPositionY(2);
			float p1HeadX = _sf4Memory.GetP1HeadX();
			float p2HeadX = _sf4Memory.GetP2HeadX();
			float p1HeadY = _sf4Memory.GetP1HeadY();
			float p2HeadY = _sf4Memory.GetP2HeadY();

			bool p1FollowEnable, p1HeadFollowEnable;
			bool p2FollowEnable, p2HeadFollowEnable;
			bool p1LookAtEnable, p2LookAtEnable;
			bool p1HeadLookAtEnable, p2HeadLookAtEnable;
			bool freeMovementEnable, freeAngleEnable;
			CameraInformationModel followCamModel;

			_directorInterface.GetFollowCamSettings(out followCamModel, out p1FollowEnable, out p1HeadFollowEnable,out p2FollowEnable, out p2HeadFollowEnable, out p1LookAtEnable, out p1HeadLookAtEnable, out p2LookAtEnable, out p2HeadLookAtEnable, out freeMovementEnable, out freeAngleEnable);

			// Compare back to the old values to see if the camera has been updated.
			if (Math.Abs(followCamModel.PositionX - _xPosFollow) > Tolerance ||
			    Math.Abs(followCamModel.PositionY - _yPosFollow) > Tolerance ||
			    Math.Abs(followCamModel.PositionZ - _zPosFollow) > Tolerance ||
			    Math.Abs(followCamModel.Zoom - _camZoomFollow) > Tolerance ||
			    Math.Abs(followCamModel.TargetX - _xLookAtFollow) > Tolerance ||
			    Math.Abs(followCamModel.TargetY - _yLookAtFollow) > Tolerance ||
			    Math.Abs(followCamModel.TargetZ - _zLookAtFollow) > Tolerance ||
			    Math.Abs(followCamModel.Roll - _camRollFollow) > Tolerance)
			{
				// Set the old values
				_xPosFollow = followCamModel.PositionX;
				_yPosFollow = followCamModel.PositionY;
				_zPosFollow = followCamModel.PositionZ;
				_camZoomFollow = followCamModel.Zoom;
				_xLookAtFollow = followCamModel.TargetX;
				_yLookAtFollow = followCamModel.TargetY;
				_zLookAtFollow = followCamModel.TargetZ;
				_camRollFollow = followCamModel.Roll;
			}

			// SF4 cam switches when the player jumps
			if (p1X > p2X)
			{
				if (p1FollowEnable || p1HeadFollowEnable)
				{
					// Mirror the position offset
					_xPosFollow = -_xPosFollow;
				}

				if (p1LookAtEnable || p1HeadLookAtEnable)
				{
					// Mirror the look-at offset
					_xLookAtFollow = -_xLookAtFollow;
				}
			}
			else
			{
				if (p2FollowEnable || p2HeadFollowEnable)
				{
					// Mirror the position offset
					_xPosFollow = -_xPosFollow;
				}

				if (p2LookAtEnable || p2HeadLookAtEnable)
				{
					// Mirror the look-at offset
					_xLookAtFollow = -_xLookAtFollow;
				}
			}

			if (p1FollowEnable)
			{
				_sf4Memory.SetCamX(p1X + _xPosFollow);
				_sf4Memory.SetCamY(p1Y + _yPosFollow);
				// Depth is always taken as 0 plus the offset, not from the player's position.
				_sf4Memory.SetCamZ(0 + _zPosFollow);
			}
			else
			{
				if (p2FollowEnable)
				{
					_sf4Memory.SetCamX(p2X + _xPosFollow);
					_sf4Memory.SetCamY(p2Y + _yPosFollow);
					_sf4Memory.SetCamZ(0 + _zPosFollow);
				}
			}

			if (p1LookAtEnable)
			{
				_sf4Memory.SetCamTargetX(p1X + _xLookAtFollow);
				_sf4Memory.SetCamTargetY(p1Y + _yLookAtFollow);
				_sf4Memory.SetCamTargetZ(0 + _zLookAtFollow);
			}
			else
			{
				if (p2LookAtEnable)
				{
					_sf4Memory.SetCamTargetX(p2X + _xLookAtFollow);
					_sf4Memory.SetCamTargetY(p2Y + _yLookAtFollow);
					_sf4Memory.SetCamTargetZ(0 + _zLookAtFollow);
				}
			}

			// The head-based settings are applied after the body-based ones, so when both are
			// enabled the head position wins.
			if (p1HeadFollowEnable)
			{
				_sf4Memory.SetCamX(p1HeadX + _xPosFollow);
				_sf4Memory.SetCamY(p1HeadY + _yPosFollow);
				_sf4Memory.SetCamZ(0 + _zPosFollow);
			}
			else
			{
				if (p2HeadFollowEnable)
				{
					_sf4Memory.SetCamX(p2HeadX + _xPosFollow);
					_sf4Memory.SetCamY(p2HeadY + _yPosFollow);
					_sf4Memory.SetCamZ(0 + _zPosFollow);
				}
			}

			if (p1HeadLookAtEnable)
			{
				_sf4Memory.SetCamTargetX(p1HeadX + _xLookAtFollow);
				_sf4Memory.SetCamTargetY(p1HeadY + _yLookAtFollow);
				_sf4Memory.SetCamTargetZ(0 + _zLookAtFollow);
			}
			else
			{
				if (p2HeadLookAtEnable)
				{
					_sf4Memory.SetCamTargetX(p2HeadX + _xLookAtFollow);
					_sf4Memory.SetCamTargetY(p2HeadY + _yLookAtFollow);
					_sf4Memory.SetCamTargetZ(0 + _zLookAtFollow);
				}
			}

			if (freeMovementEnable)
			{
				// In movementOnly mode the rotation is the identity and the target is not written.
				// Keys move the camera along +Z and its sideways axis only.
				FreeViewMode(mouseX, mouseY, true, false);
			}

			if (freeAngleEnable)
			{
				// In angleOnly mode the mouse turns the target but the camera position is never
				// written.
				FreeViewMode(mouseX, mouseY, false, true);
			}

			// These are written after FreeViewMode, so the follow settings' zoom and roll replace
			// the free-cam values FreeViewMode has just written.
			_sf4Memory.SetCamZoom(_camZoomFollow);
			_sf4Memory.SetCamRoll(_camRollFollow);
		}

		/// <summary>
		/// The SetStaticCam method.
		/// </summary>
		private void SetStaticCam()
		{
			CameraInformationModel camModel;
			_directorInterface.GetStaticCamSettings(out camModel);

			try
			{
				// Compare back to the old values to see if the camera has been updated.
				if (Math.Abs(camModel.PositionX - _xPosFollow) > Tolerance ||
					Math.Abs(camModel.PositionY - _yPosFollow) > Tolerance ||
					Math.Abs(camModel.PositionZ - _zPosFollow) > Tolerance ||
					Math.Abs(camModel.Zoom - _camZoomFollow) > Tolerance ||
					Math.Abs(camModel.TargetX - _xLookAtFollow) > Tolerance ||
					Math.Abs(camModel.TargetY - _yLookAtFollow) > Tolerance ||
					Math.Abs(camModel.TargetZ - _zLookAtFollow) > Tolerance ||
					Math.Abs(camModel.Roll - _camRollFollow) > Tolerance)
				{
					// Set the old values
					_xPosFollow = camModel.PositionX;
					_yPosFollow = camModel.PositionY;
					_zPosFollow = camModel.PositionZ;
					_camZoomFollow = camModel.Zoom;
					_xLookAtFollow = camModel.TargetX;
					_yLookAtFollow = camModel.TargetY;
					_zLookAtFollow = camModel.TargetZ;
					_camRollFollow = camModel.Roll;

					// Position
					_sf4Memory.SetCamX(_xPosFollow);
					_sf4Memory.SetCamY(_yPosFollow);
					_sf4Memory.SetCamZ(_zPosFollow);
					_sf4Memory.SetCamZoom(_camZoomFollow);
					_sf4Memory.SetCamTargetX(_xLookAtFollow);
					_sf4Memory.SetCamTargetY(_yLookAtFollow);
					_sf4Memory.SetCamTargetZ(_zLookAtFollow);
					_sf4Memory.SetCamRoll(_camRollFollow);
				}
			}
			catch { } // catch here if the multithreaded method collides but there will be no issues
		}

		/// <summary>
		/// The FreeViewMode method.
		/// </summary>
		/// <param name="mouseX">The mouse x.</param>
		/// <param name="mouseY">The mouse y.</param>
		/// <param name="movementOnly">if set to <c>true</c> [movement only].</param>
		/// <param name="angleOnly">if set to <c>true</c> [angle only].</param>
		private void FreeViewMode(float mouseX, float mouseY, bool movementOnly = false, bool angleOnly = false)
		{
			// Get foreground
			bool isForeground;
			_directorInterface.CheckIfForeground(out isForeground);
			if (isForeground)
			{
				// Get our key state
				bool forward, backward, left, right, up, down, zoomIn, zoomOut, rollL, rollR;
				_directorInterface.GetKeyboardState(out up, out down, out left, out right, out rollR, out rollL, out forward, out backward, out zoomIn, out zoomOut);

				// Mode angle
				_angleX += mouseX / 200f * _mouseSensitivity;
				_angleY += mouseY / 200f * _mouseSensitivity;

				float xPosition = _sf4Memory.GetCameraPositionX();
				float yPosition = _sf4Memory.GetCameraPositionY();
				float zPosition = _sf4Memory.GetCameraPositionZ();
				
				float xTargetPosition = _sf4Memory.GetCameraTargetX();
				float yTargetPosition = _sf4Memory.GetCameraTargetY();
				float zTargetPosition = _sf4Memory.GetCameraTargetZ();

				var camPosition = new Vector3(xPosition, yPosition, zPosition);
				var camLookAt = new Vector3(xTargetPosition, yTargetPosition, zTargetPosition);
				var localUp = new Vector3(0, 1, 0);

				var localDirection = new Vector3(0, 0, 1);

				Matrix viewRotationMatrix;
				if (!movementOnly)
				{
					// Pitch is applied before yaw, then both rotate the local +Z direction into a
					// unit vector.
					viewRotationMatrix = Matrix.RotationX(_angleY) * Matrix.RotationY(_angleX);
				}
				else
				{
					viewRotationMatrix = Matrix.RotationX(0) * Matrix.RotationY(0);
				}

				// Use view matrix as direction
				var direction = Vector3.TransformCoordinate(localDirection, viewRotationMatrix);

				// Get LookAt
				var pointOfView = camPosition + direction;

				// Get the view matrix
				Matrix.LookAtLH(direction, camLookAt, localUp);

				// Camera Position
				if (forward)
					camPosition += direction * 0.1f * _keyboardSensitivity;

				if (backward)
					camPosition -= direction * 0.1f * _keyboardSensitivity;

				if (left)
				{
					// Cross the directional vector with the up vector to place the camera to the left                        
					var sideDirection = direction;
					// (z, y, -x) is perpendicular to the direction in the XZ plane. It keeps the
					// direction's Y component.
					sideDirection.X = direction.Z;
					sideDirection.Z = -direction.X;

					// Move camera
					camPosition -= sideDirection * 0.1f * _keyboardSensitivity;                        
				}

				if (right)
				{
					// Cross the directional vector with the up vector to place the camera to the right                        
					var sideDirection = direction;
					sideDirection.X = direction.Z;
					sideDirection.Z = -direction.X;

					// Move camera
					camPosition += sideDirection * 0.1f * _keyboardSensitivity;            
				}

				// UpDown camera            
				if (up)
					camPosition.Y += 0.1f * _keyboardSensitivity;

				// Down
				if (down)
					camPosition.Y -= 0.1f * _keyboardSensitivity;

				if (!angleOnly)
				{
					// Move the camera if wanted
					if (forward || backward || right || left || down || up || zoomIn || zoomOut || rollL || rollR)
					{
						// ZX Plane
						if (left || right)
						{
							_sf4Memory.SetCamX(camPosition.X);
							_sf4Memory.SetCamZ(camPosition.Z);
						}
						else
						{
							// XYZ Plane
							_sf4Memory.SetCamX(camPosition.X);
							_sf4Memory.SetCamY(camPosition.Y);
							_sf4Memory.SetCamZ(camPosition.Z);
						}

						// The rotation has not changed, so direction is the same. pointOfView is
						// rebuilt so the target stays one unit ahead of the moved position.
						direction = Vector3.TransformCoordinate(localDirection, viewRotationMatrix);
						pointOfView = camPosition + direction;
					}
				}

				if (!movementOnly)
				{
					// LookAt
					_sf4Memory.SetCamTargetX(pointOfView.X);
					_sf4Memory.SetCamTargetZ(pointOfView.Z);
					_sf4Memory.SetCamTargetY(pointOfView.Y);
				}

				// Roll
				if (rollR)
					_freeRoll -= 0.05f * _keyboardSensitivity;

				if (rollL)
					_freeRoll += 0.05f * _keyboardSensitivity;

				// Zoom
				if (zoomOut)
					_freeZoom += 0.005f * _keyboardSensitivity;

				if (zoomIn)
					_freeZoom -= 0.005f * _keyboardSensitivity;

				// Zoom and roll are written on every call, even with no input, so any other value
				// set by the game is overwritten.
				_sf4Memory.SetCamZoom(_freeZoom);
				_sf4Memory.SetCamRoll(_freeRoll);
			}
		}

		/// <summary>
		///     The prototype of our hooked Present function
		/// </summary>
		/// <param name="direct3DDevice">
		/// The direct 3 d device.
		/// </param>
		/// <param name="pSourceRect">
		/// The p source rect.
		/// </param>
		/// <param name="pDestRect">
		/// The p dest rect.
		/// </param>
		/// <param name="windowOverride">
		/// The window override.
		/// </param>
		/// <param name="region">
		/// The region.
		/// </param>
		/// <returns>
		/// The <see cref="int"/>.
		/// </returns>
		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
		private unsafe delegate int DPresent(IntPtr direct3DDevice, Rectangle* pSourceRect, Rectangle* pDestRect, IntPtr windowOverride, IntPtr region);

		[Flags]
		private enum BodyPartsActiveFlag : uint
		{
			None = 0,
			Waist = 1 << 0,
			Stomach = 1 << 1,
			Chest = 1 << 2,
			Head = 1 << 3,
			LeftShoulder = 1 << 4,
			LeftElbow = 1 << 5,
			LeftWrist = 1 << 6,
			LeftHand = 1 << 7,
			LeftHip = 1 << 8,
			LeftKnee = 1 << 9,
			LeftAnkle = 1 << 10,
			LeftFoot = 1 << 11,
			RightShoulder = 1 << 12,
			RightElbow = 1 << 13,
			RightWrist = 1 << 14,
			RightHand = 1 << 15,
			RightHip = 1 << 16,
			RightKnee = 1 << 17,
			RightAnkle = 1 << 18,
			RightFoot = 1 << 19,
			LeftArm = 1 << 20,
			LeftLeg = 1 << 21,
			RightArm = 1 << 22,
			RightLeg = 1 << 23,
			/// <summary>
			/// Each group combines its limb bit with its joint bits. For example, LeftArmAll is
			/// 0x100000 | 0xF0 = 0x1000F0.
			/// </summary>
			LeftArmAll = LeftArm | LeftShoulder | LeftElbow | LeftWrist | LeftHand,
			LeftLegAll = LeftLeg | LeftHip | LeftKnee | LeftAnkle | LeftFoot,
			RightArmAll = RightArm | RightShoulder | RightElbow | RightWrist | RightHand,
			RightLegAll = RightLeg | RightHip | RightKnee | RightAnkle | RightFoot
		}

		/// <summary>
		/// The run.
		/// </summary>
		/// <param name="inContext">The in context.</param>
		/// <param name="inChannelName">Name of the in channel.</param>
		public unsafe void Run(
			RemoteHooking.IContext inContext,
			String inChannelName)
		{
			_directorInterface.WriteLine(string.Format("The hot PID is {0}, using channel name: {1}", inContext.HostPID, inChannelName));
			
			// Initialize memory
			_sf4Memory = new SF4Memory();

			// Create a temporary device to find the Present pointer
			var direct3D = new Direct3D();
			// This 1x1 device exists only so its function table can be read. The Present address
			// found there is the one the game's own device calls, so hooking it affects the game.
			var device = new Device(direct3D, 0, SlimDX.Direct3D9.DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded, new PresentParameters[] { new PresentParameters()
			{
				BackBufferWidth = 1,
				BackBufferHeight = 1
			}});

			// Obtain the pointer to the virtual function table out of the direct3D device
			var ptr = device.ComPointer;
			// The device's first pointer-sized field is its virtual function table. Reading it as
			// Int32 assumes a 32-bit process.
			ptr = (IntPtr)Marshal.ReadInt32(ptr);

			// Obtain the pointer to Present out of the virtual function table
			ptr += 0x44;
			ptr = (IntPtr)Marshal.ReadInt32(ptr);

			// The temporary device and Direct3D object are no longer needed
			device.Dispose();
			direct3D.Dispose();

			// hook the present function			
			this._presentHooker = LocalHook.Create(
				ptr,
				new DPresent(PresentHook),
				this);

			// With EasyHook, an exclusive ACL of { 0 } turns the hook on for every thread except
			// the current one. This thread can therefore still call Present without re-entering
			// PresentHook.
			_presentHooker.ThreadACL.SetExclusiveACL(new[] { 0 });
			
			// Run must not return while the hook is live. _active is refreshed from Active by the
			// hook on each presented frame, so the loop ends one frame after the controller clears
			// Active. If the game stops presenting, the loop never ends.
			_directorInterface.Active = true;
			_active = _directorInterface.Active;
			while (_active)
			{
			}

			_presentHooker.Dispose();
		}

		/// <summary>
		/// The get window location.
		/// </summary>
		/// <returns>
		/// The <see cref="System.Windows.Rect"/>.
		/// </returns>
		public Rect GetWindowLocation()
		{
			// This requires a running process named SSFIV. With none, indexing [0] throws; with
			// several, the first one is used.
			var processes = Process.GetProcessesByName("SSFIV");
			var process = processes[0];
			var hwnd = process.MainWindowHandle;

			var window = new Rect();
			NativeUtilities.GetWindowRect(hwnd, ref window);
			return window;
		}

		/// <summary>
		/// Alternative method to hook an end scene function. This can be more reliable for games.
		/// </summary>
		/// <param name="direct3DDevice"></param>
		/// <returns>The HResult</returns>
		public int EndSceneHook(IntPtr direct3DDevice)
		{
			// Check if this is the first frame
			if (!_opened)
			{
				_sf4Memory.InitializeMemory();
				_directorInterface.WriteLine("Street Fighter 4 Process hooked.");
				_opened = true;
			}

			// Initialize the device
			this.InitializeDevice(direct3DDevice);

			// Check it's state
			_active = _directorInterface.Active;

			// Check if the director is enabled
			_director = _directorInterface.Active;

			// Disable P-camera MUST be BEFORE the device check so that the pointer is valid
			bool noPcam = _director && _directorInterface.CameraType != DirectorInterface.CameraTypeEnum.Default;
			if (_noPcam != noPcam)
			{
				_noPcam = noPcam;
				_sf4Memory.ApplyNOPToCamFunction(_noPcam);
				_directorInterface.WriteLine("CamNOP = " + _noPcam);
			}

			// Do the directing stuff before the frame is drawn
			if (_director)
				Director(_device);

			// Call end scene
			return _device.EndScene().Code;
		}

		/// <summary>
		///     Our present hook, this will be executed instead of Direct3d's normal present everytime the game
		///     calls IDirect3dDevice->Present()
		/// </summary>
		/// <param name="direct3DDevice">
		/// The direct 3 d device.
		/// </param>
		/// <param name="pSourceRect">
		/// The p source rect.
		/// </param>
		/// <param name="pDestRect">
		/// The p dest rect.
		/// </param>
		/// <param name="windowOverride">
		/// The window override.
		/// </param>
		/// <param name="region">
		/// The region.
		/// </param>
		/// <returns>
		/// The <see cref="int"/>.
		/// </returns>
		unsafe int PresentHook(
			IntPtr direct3DDevice,
			Rectangle* pSourceRect,
			Rectangle* pDestRect,
			IntPtr windowOverride,
			IntPtr region)
		{
			// Check if this is the first frame
			if (!_opened)
			{
				_sf4Memory.InitializeMemory();
				_directorInterface.WriteLine("Street Fighter 4 Process hooked.");
				_opened = true;
			}

			// Initialize device
			this.InitializeDevice(direct3DDevice);

			// Check it's state
			_active = _directorInterface.Active;

			// Check if the director is enabled
			_director = _directorInterface.Active;

			// Disable P-camera MUST be BEFORE the device check so that the pointer is valid
			bool noPcam = _director && _directorInterface.CameraType != DirectorInterface.CameraTypeEnum.Default;
			if (_noPcam != noPcam)
			{
				_noPcam = noPcam;
				_sf4Memory.ApplyNOPToCamFunction(_noPcam);
				_directorInterface.WriteLine("CamNOP = " + _noPcam);
			}

			// Do the directing stuff before the frame is drawn
			if (_director)
				Director(_device);

			// Check if the source and destination rectangles are set
			if (pSourceRect == null || pDestRect == null || (*pSourceRect == Rectangle.Empty))
				return
					_device.Present().Code;

			// The game's RECTs hold left, top, right and bottom where a Rectangle holds X, Y, width and height
			var source = Rectangle.FromLTRB(pSourceRect->X, pSourceRect->Y, pSourceRect->Width, pSourceRect->Height);
			var destination = Rectangle.FromLTRB(pDestRect->X, pDestRect->Y, pDestRect->Width, pDestRect->Height);

			// Call the Orginal present function
			return windowOverride != IntPtr.Zero
				? _device.Present(source, destination, windowOverride).Code
				: _device.Present(source, destination).Code;
		}
	}
}
