/*
 * Byte offsets of body-part boxes within a memory block, spaced 160 bytes apart within each group.
 */
namespace MelmeNo.HitBoxViewer.Utilities
{
    internal enum PushBoxOffset : uint
    {
        Waist = 80,
        Stomach = 240,
        Chest = 400,
        Head = 560
    }

    internal enum BodyPartHurtBoxOffset : uint
    {
        /// <summary>
        /// Each offset equals 1360 + 160 times the part's bit index in BodyPartsActiveFlag. Head,
        /// bit 3, gives 1360 + 480 = 1840.
        /// </summary>
        Waist = 1360,
        Stomach = 1520,
        Chest = 1680,
        Head = 1840,
        LeftShoulder = 2000,
        LeftElbow = 2160,
        LeftWrist = 2320,
        LeftHand = 2480,
        LeftHip = 2640,
        LeftKnee = 2800,
        LeftAnkle = 2960,
        LeftFoot = 3120,
        RightShoulder = 3280,
        RightElbow = 3440,
        RightWrist = 3600,
        RightHand = 3760,
        RightHip = 3920,
        RightKnee = 4080,
        RightAnkle = 4240,
        RightFoot = 4400
    }

    internal enum ThrowVulnerableBoxOffset : uint
    {
        Waist = 9040,
        Stomach = 9200,
        Chest = 9360,
        Head = 9520
    }
}
