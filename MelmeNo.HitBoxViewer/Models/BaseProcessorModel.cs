/*
 * Base of every processor model: Main queues one per enabled box kind and player on the thread
 * pool, each reads its part of game memory in Calculate, adds what it found to the static box or
 * triangle list shared by all models, and signals its done event for Main's WaitAll. Also holds
 * the colour of each box kind.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using MelmeNo.HitBoxViewer.Models.Structs;

namespace MelmeNo.HitBoxViewer.Models
{
	internal abstract class BaseProcessorModel
	{
		#region Colours

		/// <summary>
		/// Box colours are partly transparent, so the game shows through once alpha blending is on.
		/// </summary>
		internal static readonly Color PushBoxColor = Color.FromArgb(90, 255, 255, 0);
		internal static readonly Color HurtBoxColor = Color.FromArgb(120, 0, 0, 255);
		internal static readonly Color ProximityBoxColor = Color.FromArgb(90, 255, 165, 0);
		internal static readonly Color ProjectileProximityBoxColor = Color.FromArgb(90, 255, 105, 180);
		internal static readonly Color ThrowHitBoxColor = Color.FromArgb(120, 0, 255, 0);
		internal static readonly Color ProjectileBoxColor = Color.FromArgb(120, 255, 0, 255);
		internal static readonly Color MiscellaneousBoxColor = Color.FromArgb(120, 0, 255, 255);
		internal static readonly Color HitBoxColor = Color.FromArgb(120, 255, 0, 0);
		internal static readonly Color PositionBoxColor = Color.FromArgb(200, 255, 255, 255);
		internal static readonly Color ChargeIndicatorColor = Color.FromArgb(170, 255, 215, 0);

		#endregion Colours

		/// <summary>
		/// Shared by all models of a frame; Main replaces both bags before it queues any model.
		/// </summary>
		internal static ConcurrentBag<BoxData> BoxDataList = new ConcurrentBag<BoxData>();
		internal static ConcurrentBag<TriangleData> TriangleDataList = new ConcurrentBag<TriangleData>();

		protected Common.Utilities.SF4Memory SF4Memory { get; }

		/// <summary>
		/// Set once Calculate has returned; Main waits on it.
		/// </summary>
		internal ManualResetEvent DoneEvent { get; }

		/// <summary>
		/// The kind of box this model gathers, its class name without "BoxProcessorModel".
		/// </summary>
		internal string BoxName { get; set; }

		/// <summary>
		/// Reads this model's part of game memory and adds its boxes or triangles to the shared lists.
		/// </summary>
		protected abstract void Calculate();

		/// <summary>
		/// Thread-pool entry: runs Calculate, then sets DoneEvent.
		/// </summary>
		internal void ThreadPoolCallback(object threadContext)
		{
			Calculate();
			DoneEvent.Set();
		}

		protected BaseProcessorModel(Common.Utilities.SF4Memory sf4Memory, ManualResetEvent doneEvent)
		{
			SF4Memory = sf4Memory;
			DoneEvent = doneEvent;
		}
	}
}
