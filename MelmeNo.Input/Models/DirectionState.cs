/*
 * The stick directions in numpad notation: each value is the key of a numeric keypad that points
 * that way, 5 being the neutral stick.
 */
namespace MelmeNo.Input.Models
{
    public enum DirectionState
    {
        DownLeft = 1,
        Down = 2,
        DownRight = 3,
        Left = 4,
        Neutral = 5,
        Right = 6,
        UpLeft = 7,
        Up = 8,
        UpRight = 9
    }
}
