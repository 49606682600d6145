/*
 * Gathers one player's other active boxes each frame (the game's list beside the projectile
 * lists) and adds them, filled in the miscellaneous colour, to the shared box list that Main sorts
 * by Priority and draws; Main queues it with the strike boxes.
 */
using System.Threading;
using MelmeNo.HitBoxViewer.Utilities;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class MiscellaneousBoxProcessorModel : BaseProcessorModel
	{
		readonly int _player;

		protected override void Calculate()
		{
			// Priorities start at 6000 for player 1 and 6500 for player 2, just below the strike
			// boxes they are shown with.
			uint boxIndex = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1MiscBoxes : PriorityEnumerators.PriorityEnumerator.P2MiscBoxes);
			var data = SF4Memory.GetActiveBoxData(SF4Memory.GetActiveOtherBoxes(_player));
			foreach (var pieceOfData in data)
			{
				var boxData = new Structs.BoxData
				{
					Color = MiscellaneousBoxColor,
					Fill = true,
					BoxPoints = HitBoxViewerDrawingUtilities.GetBoxFromArrayOnHit(pieceOfData, 0u),
					Priority = boxIndex,
				};
				BoxDataList.Add(boxData);
				boxIndex++;
			}
		}

		public MiscellaneousBoxProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, int player) : base(sf4Memory, doneEvent)
		{
			_player = player;
			BoxName = nameof(MiscellaneousBoxProcessorModel).Replace("BoxProcessorModel", string.Empty);
		}
	}
}
