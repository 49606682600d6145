/*
 * Marks one player's position each frame: a small square outline around the point the game holds
 * for that player, added in the position colour to the shared box list that Main sorts by
 * Priority, so it is drawn last, on top of every other box.
 */
using System.Threading;
using MelmeNo.HitBoxViewer.Utilities;
using SlimDX;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class PositionBoxProcessorModel : BaseProcessorModel
	{
		/// <summary>
		/// Side of the square in game units, centred on the position.
		/// </summary>
		private const float Size = 0.1f;

		readonly int _player;

		protected override void Calculate()
		{
			// Corners go round the square in the order DrawSquareAroundPoint uses: for a position
			// of (1, 0) they are (0.95, -0.05), (0.95, 0.05), (1.05, 0.05) and (1.05, -0.05).
			var x = SF4Memory.GetPlayerPositionX(_player);
			var y = SF4Memory.GetPlayerPositionY(_player);
			var boxData = new Structs.BoxData
			{
				Color = PositionBoxColor,
				Fill = false,
				BoxPoints = new Structs.BoxPoints
				{
					A = new Vector3(x - Size / 2, y - Size / 2, 0f),
					B = new Vector3(x - Size / 2, y + Size / 2, 0f),
					C = new Vector3(x + Size / 2, y + Size / 2, 0f),
					D = new Vector3(x + Size / 2, y - Size / 2, 0f),
				},
				Priority = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1PositionBoxes : PriorityEnumerators.PriorityEnumerator.P2PositionBoxes),
			};
			BoxDataList.Add(boxData);
		}

		public PositionBoxProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, int player) : base(sf4Memory, doneEvent)
		{
			_player = player;
			BoxName = nameof(PositionBoxProcessorModel).Replace("BoxProcessorModel", string.Empty);
		}
	}
}
