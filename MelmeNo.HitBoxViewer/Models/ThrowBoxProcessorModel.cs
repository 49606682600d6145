/*
 * Gathers one player's active throw boxes each frame and adds them, filled in the throw color, to
 * the shared box list that Main sorts by Priority and draws once every processor model is done.
 */
using System.Threading;
using MelmeNo.HitBoxViewer.Utilities;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class ThrowBoxProcessorModel : BaseProcessorModel
	{
		readonly int _player;

		protected override void Calculate()
		{
			// Priorities start at 4000 for player 1 and 4500 for player 2, above the proximity
			// range, so throw boxes are drawn after proximity boxes and land on top.
			uint boxIndex = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1ThrowBoxes : PriorityEnumerators.PriorityEnumerator.P2ThrowBoxes);
			var data = SF4Memory.GetActiveBoxData(SF4Memory.GetActiveGrabBoxAddresses(_player));
			foreach (var pieceOfData in data)
			{
				var boxData = new Structs.BoxData
				{
					Color = ThrowHitBoxColor,
					Fill = true,
					BoxPoints = HitBoxViewerDrawingUtilities.GetBoxFromArrayOnHit(pieceOfData, 0u),
					Priority = boxIndex,
				};
				BoxDataList.Add(boxData);
				boxIndex++;
			}
		}

		public ThrowBoxProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, int player) : base(sf4Memory, doneEvent)
		{
			_player = player;
			BoxName = nameof(ThrowBoxProcessorModel).Replace("BoxProcessorModel", string.Empty);
		}
	}
}
