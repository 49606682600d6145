/*
 * Gathers one player's active projectile boxes each frame, from the fireball list and the list of
 * projectiles that are not fireballs, and adds them, filled in the projectile colour, to the
 * shared box list that Main sorts by Priority and draws once every processor model is done.
 */
using System.Linq;
using System.Threading;
using MelmeNo.HitBoxViewer.Utilities;

namespace MelmeNo.HitBoxViewer.Models
{
	internal class ProjectileBoxProcessorModel : BaseProcessorModel
	{
		readonly int _player;

		protected override void Calculate()
		{
			// Priorities start at 5000 for player 1 and 5500 for player 2, between throw and
			// miscellaneous boxes. Both lists' address pairs go to one GetActiveBoxData call,
			// which skips zero and repeated addresses.
			uint boxIndex = (uint)(_player == 1 ? PriorityEnumerators.PriorityEnumerator.P1ProjectileBoxes : PriorityEnumerators.PriorityEnumerator.P2ProjectileBoxes);
			var addresses = SF4Memory.GetActiveProjectileBoxAddresses(_player).Concat(SF4Memory.GetActiveNonFireballProjectileBoxAddresses(_player)).ToArray();
			var data = SF4Memory.GetActiveBoxData(addresses);
			foreach (var pieceOfData in data)
			{
				var boxData = new Structs.BoxData
				{
					Color = ProjectileBoxColor,
					Fill = true,
					BoxPoints = HitBoxViewerDrawingUtilities.GetBoxFromArrayOnHit(pieceOfData, 0u),
					Priority = boxIndex,
				};
				BoxDataList.Add(boxData);
				boxIndex++;
			}
		}

		public ProjectileBoxProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent, int player) : base(sf4Memory, doneEvent)
		{
			_player = player;
			BoxName = nameof(ProjectileBoxProcessorModel).Replace("BoxProcessorModel", string.Empty);
		}
	}
}
