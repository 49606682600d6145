/*
 * Priority values for box kinds per player. Kinds step by 1000 and player 2 sits 500 above player
 * 1, so both players' boxes of one kind sort together ahead of the next kind.
 */
namespace MelmeNo.HitBoxViewer.Utilities
{
    class PriorityEnumerators
    {
        public enum PriorityEnumerator : uint
        {
            P1PushBoxes = 0,
            P1HurtBoxes = 1000,
            P1ProximityBoxes = 2000,
            P1ProjectileProximityBoxes = 3000,
            P1ThrowBoxes = 4000,
            P1ProjectileBoxes = 5000,
            P1MiscBoxes = 6000,
            P1StrikeBoxes = 7000,
            P1PositionBoxes = 8000,
            P2PushBoxes = 500,
            P2HurtBoxes = 1500,
            P2ProximityBoxes = 2500,
            P2ProjectileProximityBoxes = 3500,
            P2ThrowBoxes = 4500,
            P2ProjectileBoxes = 5500,
            P2MiscBoxes = 6500,
            P2StrikeBoxes = 7500,
            P2PositionBoxes = 8500
        }
    }
}
