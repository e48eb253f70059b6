/*
 * Power-up kinds stored as one byte each; None is zero, so an unset value means no power.
 */
using UnityEngine;

namespace DradeNor.Gameplay
{
    public enum PowerType : byte
    {
        None = 0,

        DoubleShot,
        TripleShot,
        Laser,
        Cannon,
        Heal,

        SpeedUp,
        Magnet,

        QuadShot,
        DoubleCannon,

        SpeedUp2,
        SpeedUp3,
        Spring,
        ZeroG
    }
}
