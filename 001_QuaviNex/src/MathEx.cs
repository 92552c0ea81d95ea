/*
 * Float-based wrappers over System.Math that cast results to int or float, plus one shared Random
 * giving values in [0, 1).
 */
using System;

public static class MathEx
{
    static Random _random = new Random();

    public static int Floor(float x)
    {
        return (int)Math.Floor(x);
    }

    public static int Round(float x)
    {
        // Math.Round on a double rounds halves to even, so 2.5 gives 2.
        return (int)Math.Round(x);
    }

    public static float Random()
    {
        return (float)_random.NextDouble();
    }

    public static float Sin(float x)
    {
        return (float)Math.Sin(x);
    }

    public static float Cos(float x)
    {
        return (float)Math.Cos(x);
    }

    public static float Tan(float x)
    {
        return (float)Math.Tan(x);
    }

    public static int Ceil(float x)
    {
        return (int)Math.Ceiling(x);
    }
}
