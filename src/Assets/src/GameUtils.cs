/*
 * Small math and string helpers shared across the game.
 */
using UnityEngine;

public static class GameUtils 
{
    public static int Sign(float a)
    {
        // Zero and NaN both fall through to 0, since every comparison with NaN is false.
        if (a > 0)
            return 1;
        else if (a < 0)
            return -1;
        return 0;
    }

    public static bool SameSign(float a, float b)
    {
        // Zero matches only zero: SameSign(0, 3) is false.
        return (Sign(a) == Sign(b));
    }

    // Split text using the delimiter provided and put it in the array
    public static string[] SplitPart(string str_parts, char[] delimiter)
    {
        return str_parts.Split(delimiter);
    }

    public static bool IsApproximately(float a, float b, float epsilon)
    {
        // The comparison is strict, so a difference exactly equal to epsilon does not count.
        return (Mathf.Abs(a - b) < epsilon);
    }

    public static float SquaredDistance(Vector2 a, Vector2 b)
    {
        float dx = b.x - a.x;
        float dy = b.y - a.y;
        return dx * dx + dy * dy;
    }

    public static Rect Lerp(Rect a, Rect b, float t)
    {
        // Rect is a struct, so a is a copy and the caller's rectangle stays unchanged.
        a.x = Mathf.Lerp(a.x, b.x, t);
        a.y = Mathf.Lerp(a.y, b.y, t);
        a.width = Mathf.Lerp(a.width, b.width, t);
        a.height = Mathf.Lerp(a.height, b.height, t);
        return a;
    }
}
