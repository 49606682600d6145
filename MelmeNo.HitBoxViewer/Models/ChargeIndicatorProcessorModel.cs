/*
 * Turns both players' charge values into filled triangles near the camera target: player 1's to
 * the left of it, player 2's to the right, one triangle per charge slot that holds a value, its
 * height growing with the value. Characters without charge moves read all zeros and get none.
 * The triangles go to the shared triangle list, which Main draws after the boxes.
 */
using System.Threading;
using SlimDX;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class ChargeIndicatorProcessorModel : BaseProcessorModel
	{
		/// <summary>
		/// Game units: the half width of a triangle, the step between a player's triangles, the
		/// height per unit of charge, and how far above the target the bases sit.
		/// </summary>
		private const float HalfWidth = 0.05f;
		private const float Step = 0.15f;
		private const float HeightPerCharge = 0.005f;
		private const float Lift = 0.5f;

		readonly float _cameraTargetX;
		readonly float _cameraTargetY;
		readonly int _viewportHeight;
		readonly int _viewportWidth;

		protected override void Calculate()
		{
			// The players' rows start half a unit times the aspect ratio from the target, so they
			// stay the same share of the screen apart on wide and narrow viewports: at 1280 x 720,
			// 0.89 units to each side.
			var start = 0.5f * _viewportWidth / _viewportHeight;
			for (var player = 1; player <= 2; player++)
			{
				var side = player == 1 ? -1 : 1;
				var charges = SF4Memory.GetCharacterCharge(player);
				for (var i = 0; i < charges.Length; i++)
				{
					if (charges[i] == 0)
						continue;
					var x = _cameraTargetX + side * (start + i * Step);
					var y = _cameraTargetY + Lift;
					TriangleDataList.Add(new Structs.TriangleData
					{
						Color = ChargeIndicatorColor,
						Fill = true,
						TrianglePoints = new Structs.TrianglePoints
						{
							A = new Vector3(x - HalfWidth, y, 0f),
							B = new Vector3(x, y + charges[i] * HeightPerCharge, 0f),
							C = new Vector3(x + HalfWidth, y, 0f),
						},
					});
				}
			}
		}

		public ChargeIndicatorProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, float cameraTargetX, float cameraTargetY, int viewportHeight, int viewportWidth) : base(sf4Memory, doneEvent)
		{
			_cameraTargetX = cameraTargetX;
			_cameraTargetY = cameraTargetY;
			_viewportHeight = viewportHeight;
			_viewportWidth = viewportWidth;
			BoxName = nameof(ChargeIndicatorProcessorModel).Replace("ProcessorModel", string.Empty);
		}
	}
}
