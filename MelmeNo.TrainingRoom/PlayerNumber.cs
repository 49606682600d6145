/*
 * The two sides of a match; the value is the player number SF4Memory takes.
 */
namespace MelmeNo.TrainingRoom
{
    public enum PlayerNumber
    {
        One = 1,
        Two = 2
    }
}
