/*
 * Serves both hurt and push boxes of one player from the block GetHurtBoxes reads: with its push
 * flag it adds the four push boxes, filled in the push colour; with its hurt flag it adds the
 * twenty body-part hurt boxes, outlined in the hurt colour. Main sorts the shared box list by
 * Priority, so push boxes lie under everything and hurt boxes come next.
 */
using System;
using System.Threading;
using MelmeNo.HitBoxViewer.Utilities;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class HurtBoxProcessorModel : BaseProcessorModel
	{
		readonly int _player;
		readonly bool _hurtBoxes;
		readonly bool _pushBoxes;

		protected override void Calculate()
		{
			// One read holds every box; each offset is where a box's four corners start.
			var data = SF4Memory.GetHurtBoxes(_player);

			if (_pushBoxes)
			{
				// Push boxes count up from 0 for player 1 and 500 for player 2.
				uint boxIndex = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1PushBoxes : PriorityEnumerators.PriorityEnumerator.P2PushBoxes);
				foreach (PushBoxOffset offset in Enum.GetValues(typeof(PushBoxOffset)))
				{
					BoxDataList.Add(new Structs.BoxData
					{
						Color = PushBoxColor,
						Fill = true,
						BoxPoints = HitBoxViewerDrawingUtilities.GetBoxFromArray(data, (uint)offset),
						Priority = boxIndex,
					});
					boxIndex++;
				}
			}

			if (_hurtBoxes)
			{
				// Hurt boxes count up from 1000 for player 1 and 1500 for player 2; they are drawn
				// as outlines, since the body parts overlap.
				uint boxIndex = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1HurtBoxes : PriorityEnumerators.PriorityEnumerator.P2HurtBoxes);
				foreach (BodyPartHurtBoxOffset offset in Enum.GetValues(typeof(BodyPartHurtBoxOffset)))
				{
					BoxDataList.Add(new Structs.BoxData
					{
						Color = HurtBoxColor,
						Fill = false,
						BoxPoints = HitBoxViewerDrawingUtilities.GetQuadFromArray(data, (uint)offset),
						Priority = boxIndex,
					});
					boxIndex++;
				}
			}
		}

		public HurtBoxProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, int player, bool hurtBoxes, bool pushBoxes) : base(sf4Memory, doneEvent)
		{
			_player = player;
			_hurtBoxes = hurtBoxes;
			_pushBoxes = pushBoxes;
			BoxName = nameof(HurtBoxProcessorModel).Replace("BoxProcessorModel", string.Empty);
		}
	}
}
