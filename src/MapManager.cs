/*
 * Two-way static table between map ids and names, filled with the built-in maps when the class is
 * first used.
 */
using System.Collections.Generic;


public class MapManager
{
    private static Dictionary<string, byte> nameToId;
    private static Dictionary<byte, string> idToName;
    
    static MapManager()
    {
        nameToId = new Dictionary<string, byte>();
        idToName = new Dictionary<byte, string>();

        AddMap(0, "Fountain Square");
        AddMap(1, "Canals");
        AddMap(2, "Sewerage");
        AddMap(3, "Apartment");
        AddMap(4, "Factory");
    }

    public static void AddMap(byte id, string name)
    {
        // Add throws on a repeated name or id.
        nameToId.Add(name, id);
        idToName.Add(id, name);
    }
    
    public static string GetName(byte id)
    {
        // Unknown ids or names throw KeyNotFoundException instead of returning a default.
        return idToName[id];
    }
    
    public static byte GetId(string name)
    {
        return nameToId[name];
    }

    public static int GetCount()
    {
        return nameToId.Count;
    }

    public static List<string> GetMapNames()
    {
        // Returns a copied list of names, in the dictionary's key order.
        return new List<string>(nameToId.Keys);
    }
}
