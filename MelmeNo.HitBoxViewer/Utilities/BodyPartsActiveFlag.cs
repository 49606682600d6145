/*
 * Bit flags marking which body parts are active. Bits 0 to 19 are single joints, in the same order
 * as BodyPartHurtBoxOffset, and bits 20 to 23 are whole limbs.
 */
using System;

namespace MelmeNo.HitBoxViewer.Utilities
{
    [Flags]
    public enum BodyPartsActiveFlag : uint
    {
        None=0,
        Waist = 1 << 0,
        Stomach = 1 << 1,
        Chest = 1 << 2,
        Head = 1 << 3,
        LeftShoulder = 1 << 4,
        LeftElbow = 1 << 5,
        LeftWrist = 1 << 6,
        LeftHand = 1 << 7,
        LeftHip = 1 << 8,
        LeftKnee = 1 << 9,
        LeftAnkle = 1 << 10,
        LeftFoot = 1 << 11,
        RightShoulder = 1 << 12,
        RightElbow = 1 << 13,
        RightWrist = 1 << 14,
        RightHand = 1 << 15,
        RightHip = 1 << 16,
        RightKnee = 1 << 17,
        RightAnkle = 1 << 18,
        RightFoot = 1 << 19,

        LeftArm = 1 << 20,
        LeftLeg = 1 << 21,
        RightArm = 1 << 22,
        RightLeg = 1 << 23,
        /// <summary>
        /// Each group adds its limb bit to its four joints, so LeftArmAll is 0xF0 | 0x100000 =
        /// 0x1000F0.
        /// </summary>
        LeftArmAll = LeftShoulder | LeftElbow | LeftWrist | LeftHand | LeftArm,
        LeftLegAll = LeftHip | LeftKnee | LeftAnkle | LeftFoot | LeftLeg,
        RightArmAll = RightShoulder | RightElbow | RightWrist | RightHand | RightArm,
        RightLegAll = RightHip | RightKnee | RightAnkle | RightFoot | RightLeg
    }
}
