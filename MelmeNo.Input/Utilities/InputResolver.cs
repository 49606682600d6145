/*
 * Names the direction flags and the button flags of SF4Memory.InputEnum, and turns a numpad
 * direction into the direction flags it holds.
 */
using MelmeNo.Common.Utilities;
using MelmeNo.Input.Models;

namespace MelmeNo.Input.Utilities
{
    public static class InputResolver
    {
        public static readonly SF4Memory.InputEnum[] Directions =
        {
            SF4Memory.InputEnum.Up,
            SF4Memory.InputEnum.Down,
            SF4Memory.InputEnum.Left,
            SF4Memory.InputEnum.Right
        };

        public static readonly SF4Memory.InputEnum[] Buttons =
        {
            SF4Memory.InputEnum.LightPunch,
            SF4Memory.InputEnum.MediumPunch,
            SF4Memory.InputEnum.HeavyPunch,
            SF4Memory.InputEnum.LightKick,
            SF4Memory.InputEnum.MediumKick,
            SF4Memory.InputEnum.HeavyKick
        };

        /// <summary>
        /// A diagonal holds two flags, a straight direction one and Neutral none. Left and right
        /// are the screen's, whichever way the character faces.
        /// </summary>
        public static SF4Memory.InputEnum[] ResolveDirection(DirectionState direction)
        {
            switch (direction)
            {
                case DirectionState.DownLeft:
                    return new[] { SF4Memory.InputEnum.Down, SF4Memory.InputEnum.Left };
                case DirectionState.Down:
                    return new[] { SF4Memory.InputEnum.Down };
                case DirectionState.DownRight:
                    return new[] { SF4Memory.InputEnum.Down, SF4Memory.InputEnum.Right };
                case DirectionState.Left:
                    return new[] { SF4Memory.InputEnum.Left };
                case DirectionState.Right:
                    return new[] { SF4Memory.InputEnum.Right };
                case DirectionState.UpLeft:
                    return new[] { SF4Memory.InputEnum.Up, SF4Memory.InputEnum.Left };
                case DirectionState.Up:
                    return new[] { SF4Memory.InputEnum.Up };
                case DirectionState.UpRight:
                    return new[] { SF4Memory.InputEnum.Up, SF4Memory.InputEnum.Right };
                default:
                    return new SF4Memory.InputEnum[0];
            }
        }
    }
}
