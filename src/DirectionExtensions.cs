/*
 * Converts between Direction values and the four unit Vector2 axes, both ways; ToVec maps unlisted
 * values to zero.
 */
using UnityEngine;

public static class DirectionExtensions
{
    public static Vector2 ToVec(this Direction dir)
    {
        return dir switch
        {
            Direction.Left => Vector2.left,
            Direction.Right => Vector2.right,
            Direction.Up => Vector2.up,
            Direction.Down => Vector2.down,
            _ => Vector2.zero
        };
    }

    public static Direction ToDirection(this Vector2 dir)
    {
        // Vector2 == allows tiny float error, but any other vector, such as (2, 0) or (1, 1),
        // gives Direction.None.
        if (dir == Vector2.left) return Direction.Left;
        if (dir == Vector2.right) return Direction.Right;
        if (dir == Vector2.up) return Direction.Up;
        if (dir == Vector2.down) return Direction.Down;
        
        return Direction.None;
    }
}
