/*
 * Runs caller-supplied write or read steps over in-memory streams, and encodes a Vector3 as x, y,
 * z, an order that Write and ReadVector3 must share.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Little-endian packet building and reading; a Vector3 is three floats.
/// </summary>
public static class NetUtil
{
    public static byte[] QuickWrite(Action<BinaryWriter> write)
    {
        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            write(writer);
            writer.Flush();
            return stream.ToArray();
        }
    }

    public static void QuickRead(byte[] data, Action<BinaryReader> read)
    {
        // Reading past the end of data throws EndOfStreamException out of the callback; the reader
        // and its stream are disposed either way.
        using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
        {
            read(reader);
        }
    }

    public static void Write(BinaryWriter writer, Vector3 vector)
    {
        writer.Write(vector.x);
        writer.Write(vector.y);
        writer.Write(vector.z);
    }

    public static void ReadVector3(BinaryReader reader, ref Vector3 vector)
    {
        vector.x = reader.ReadSingle();
        vector.y = reader.ReadSingle();
        vector.z = reader.ReadSingle();
    }
}
