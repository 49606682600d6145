/*
 * Steps a timeline being played: when the current item's frames are spent, the next item in the
 * queue takes its place.
 */
using System.Collections.Generic;
using MelmeNo.TrainingRoom.ViewModels;

namespace MelmeNo.TrainingRoom.Utilities
{
    public static class TimeLineUtilities
    {
        /// <summary>
        /// Once frameCountdown is 0, dequeues the next item into item and restarts the countdown
        /// at its WaitFrames; items of 0 frames are passed over the same way. Otherwise nothing
        /// changes.
        /// </summary>
        public static void CalculateTimeLineItemCountdown(ref uint frameCountdown, Queue<TimeLineItemViewModel> timeLineQueue, ref TimeLineItemViewModel item)
        {
            while (frameCountdown == 0 && timeLineQueue.Count > 0)
            {
                item = timeLineQueue.Dequeue();
                frameCountdown = item.WaitFrames;
            }
        }
    }
}
