/*
 * Gathers the active proximity boxes of one player's projectiles each frame and adds them,
 * filled in the projectile proximity colour, to the shared box list that Main sorts by Priority
 * and draws; Main queues it with the proximity boxes.
 */
using System.Threading;
using MelmeNo.HitBoxViewer.Utilities;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class ProjectileProximityBoxProcessorModel : BaseProcessorModel
	{
		readonly int _player;

		protected override void Calculate()
		{
			// Priorities start at 3000 for player 1 and 3500 for player 2, above the players' own
			// proximity boxes.
			uint boxIndex = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1ProjectileProximityBoxes : PriorityEnumerators.PriorityEnumerator.P2ProjectileProximityBoxes);
			var data = SF4Memory.GetActiveBoxData(SF4Memory.GetActiveProjectileProximityBoxAddresses(_player));
			foreach (var pieceOfData in data)
			{
				var boxData = new Structs.BoxData
				{
					Color = ProjectileProximityBoxColor,
					Fill = true,
					BoxPoints = HitBoxViewerDrawingUtilities.GetBoxFromArrayOnHit(pieceOfData, 0u),
					Priority = boxIndex,
				};
				BoxDataList.Add(boxData);
				boxIndex++;
			}
		}

		public ProjectileProximityBoxProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, int player) : base(sf4Memory, doneEvent)
		{
			_player = player;
			BoxName = nameof(ProjectileProximityBoxProcessorModel).Replace("BoxProcessorModel", string.Empty);
		}
	}
}
