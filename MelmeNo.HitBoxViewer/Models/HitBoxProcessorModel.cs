/*
 * Gathers one player's active strike boxes each frame, following the links from the hit box list,
 * and adds them, filled in the strike colour, to the shared box list that Main sorts by Priority
 * and draws once every processor model is done. A box not "on hit" stays at the origin.
 */
using System.Threading;
using MelmeNo.HitBoxViewer.Utilities;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class HitBoxProcessorModel : BaseProcessorModel
	{
		readonly int _player;

		protected override void Calculate()
		{
			// Strike boxes count up from 7000 for player 1 and 7500 for player 2, the highest
			// box kind but position boxes, so they are drawn on top of the others.
			uint boxIndex = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1StrikeBoxes : PriorityEnumerators.PriorityEnumerator.P2StrikeBoxes);
			var data = SF4Memory.GetActiveBoxData(SF4Memory.GetActiveHitboxAddresses(_player));
			foreach (var pieceOfData in data)
			{
				var boxData = new Structs.BoxData
				{
					Color = HitBoxColor,
					Fill = true,
					BoxPoints = HitBoxViewerDrawingUtilities.GetBoxFromArrayOnHit(pieceOfData, 0u),
					Priority = boxIndex,
				};
				BoxDataList.Add(boxData);
				boxIndex++;
			}
		}

		public HitBoxProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, int player) : base(sf4Memory, doneEvent)
		{
			_player = player;
			BoxName = nameof(HitBoxProcessorModel).Replace("BoxProcessorModel", string.Empty);
		}
	}
}
