using System;

/// <summary>
/// IEEE 754 half precision floats (16 bits), as the compact transform of CREATE carries them.
/// </summary>
public static class HalfHelper
{
    public static float Decompress(ushort half)
    {
        return (float)BitConverter.UInt16BitsToHalf(half);
    }

    /// <summary>
    /// Rounds to the nearest half; values beyond ±65504 become infinity.
    /// </summary>
    public static ushort Compress(float value)
    {
        return BitConverter.HalfToUInt16Bits((Half)value);
    }
}
