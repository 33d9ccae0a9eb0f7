/*
 * Declares plain enums and small point structs for camera, input and hitbox code. The enums
 * outside the Invector namespace are global.
 */
using UnityEngine;

    public enum AnimationType { Humanoid, Generic }

namespace Invector
{
    public struct BoxPoint
    {
        public Vector3 top;
        public Vector3 center;
        public Vector3 bottom;
    }

    public struct ClipPlanePoints
    {
        public Vector3 UpperLeft;
        public Vector3 UpperRight;
        public Vector3 LowerLeft;
        public Vector3 LowerRight;
    }
}

    public enum HitboxFrom
    {
        LeftArm, RightArm, BothArms, LeftLeg, RightLeg, BothLegs
    }

    public enum TPCameraMode
    {
        FreeDirectional, FixedAngle, FixedPoint
    }

    public enum InputName
    {
        A, B, X, Y, RB, LB, RT, LT, LeftStickClick, RightStickClick, Start, Back
    }

namespace Invector
{
    /// <summary>
    /// Flags lets values combine, so Top | Bottom is 5.
    /// </summary>
    [System.Flags]
    public enum HitBarPoints
    {
        None = 0, Top = 1, Center = 2, Bottom = 4
    }
}
