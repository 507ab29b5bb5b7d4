// Replacement for PListManager, the plist helper the launcher calls on the macOS wineskin branch: it hands the
// reading and writing of Info.plist on to plist-cil. Values are kept as plist-cil objects, so every key that
// the caller does not change survives a load and a save. Only the members that src/ calls.
using System;
using System.Collections;
using System.IO;
using Claunia.PropertyList;

public static class PListManager
{
    public static bool ParsePListFile(string path, ref Hashtable dict)
    {
        try
        {
            NSDictionary root = (NSDictionary)PropertyListParser.Parse(new FileInfo(path));
            foreach (var entry in root) dict[entry.Key] = entry.Value;
            return true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("PList Load Error: " + e.Message);
            return false;
        }
    }

    public static bool SavePlistToFile(string path, Hashtable dict)
    {
        try
        {
            NSDictionary root = new NSDictionary();
            foreach (DictionaryEntry entry in dict) root.Add(entry.Key.ToString(), entry.Value as NSObject ?? NSObject.Wrap(entry.Value));
            PropertyListParser.SaveAsXml(root, new FileInfo(path));
            return true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("PList Save Error: " + e.Message);
            return false;
        }
    }
}
