/*
 * The training room's logic that touches no WPF type: the command state an input item sends for
 * its direction and buttons, and the countdown that steps a playing timeline from item to item.
 * GameViewModel looks its DisplayName up in the WPF application, so its input path is not built
 * here.
 */
using System.Collections.Generic;
using System.Linq;
using MelmeNo.Common.Utilities;
using MelmeNo.Input.Models;
using MelmeNo.Input.Utilities;
using MelmeNo.Input.ViewModels;
using MelmeNo.TrainingRoom.Utilities;
using MelmeNo.TrainingRoom.ViewModels;
using Xunit;

namespace MelmeNo.Tests
{
    public class TrainingRoomTests
    {
        [Fact]
        public void InputItemSendsTheDirectionAndButtonsHeld()
        {
            var input = new InputItemViewModel { Direction = DirectionState.DownRight, HeavyPunch = true, LightKick = true };
            Assert.Equal(SF4Memory.InputEnum.Down | SF4Memory.InputEnum.Right | SF4Memory.InputEnum.HeavyPunch | SF4Memory.InputEnum.LightKick,
                input.InputItem.InputCommandState);

            // Releasing a button and centring the stick take their bits back out; the cue then
            // sees buttons but no direction.
            input.HeavyPunch = false;
            input.Direction = DirectionState.Neutral;
            Assert.Equal(SF4Memory.InputEnum.LightKick, input.InputItem.InputCommandState);
            Assert.False(input.InputItem.Inputs.Intersect(InputResolver.Directions).Any());
            Assert.True(input.InputItem.Inputs.Intersect(InputResolver.Buttons).Any());

            input.Direction = DirectionState.UpLeft;
            Assert.Equal(SF4Memory.InputEnum.Up | SF4Memory.InputEnum.Left | SF4Memory.InputEnum.LightKick, input.InputItem.InputCommandState);
        }

        [Fact]
        public void CountdownTakesTheNextItemOnlyWhenSpent()
        {
            var first = new TimeLineItemViewModel { WaitFrames = 2 };
            var empty = new TimeLineItemViewModel { WaitFrames = 0 };
            var last = new TimeLineItemViewModel { WaitFrames = 3 };
            var queue = new Queue<TimeLineItemViewModel>(new[] { first, empty, last });
            TimeLineItemViewModel item = null;
            uint countdown = 0;

            TimeLineUtilities.CalculateTimeLineItemCountdown(ref countdown, queue, ref item);
            Assert.Same(first, item);
            Assert.Equal(2u, countdown);

            countdown = 1;
            TimeLineUtilities.CalculateTimeLineItemCountdown(ref countdown, queue, ref item);
            Assert.Same(first, item);
            Assert.Equal(1u, countdown);

            // An item of no frames is passed over straight to the next.
            countdown = 0;
            TimeLineUtilities.CalculateTimeLineItemCountdown(ref countdown, queue, ref item);
            Assert.Same(last, item);
            Assert.Equal(3u, countdown);
            Assert.Empty(queue);
        }
    }
}
