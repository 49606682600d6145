/*
 * Gathers one player's active proximity boxes each frame and adds them, filled in the proximity
 * color, to the box list shared by all processor models, which Main draws once every model signals
 * it is done.
 */
using System.Threading;
using MelmeNo.HitBoxViewer.Utilities;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class ProximityBoxProcessorModel : BaseProcessorModel
	{
		readonly int _player;

		protected override void Calculate()
		{
			// Each box gets the next Priority in its player's block, counting up from 2000 for
			// player 1 and from 2500 for player 2.
			uint boxIndex = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1ProximityBoxes : PriorityEnumerators.PriorityEnumerator.P2ProximityBoxes);
			var data = SF4Memory.GetActiveBoxData(SF4Memory.GetActiveProximityBoxAddresses(_player));
			foreach (var pieceOfData in data)
			{
				var boxData = new Structs.BoxData
				{
					Color = ProximityBoxColor,
					Fill = true,
					BoxPoints = HitBoxViewerDrawingUtilities.GetBoxFromArrayOnHit(pieceOfData, 0u),
					Priority = boxIndex,
				};
				BoxDataList.Add(boxData);
				boxIndex++;
			}
		}

		public ProximityBoxProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, int player) : base(sf4Memory, doneEvent)
		{
			_player = player;
			BoxName = nameof(ProximityBoxProcessorModel).Replace("BoxProcessorModel", string.Empty);
		}
	}
}
