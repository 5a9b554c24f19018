// Stand-in for the sound engine: banks loaded from files (plain text, one event name a line),
// and posted events recorded when a loaded bank holds them. Nothing is heard.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1,
    AK_FileNotFound = 66
}

public static class AkSoundEngine
{
    private static readonly List<string> basePaths = new List<string>();
    private static readonly Dictionary<uint, HashSet<string>> banks = new Dictionary<uint, HashSet<string>>();
    private static uint nextPlayingId = 1;

    // Every event that played, in order, with the object it played on.
    public static readonly List<(string eventName, GameObject gameObject)> posted = new List<(string, GameObject)>();

    static AkSoundEngine()
    {
        Engine.onReset += () =>
        {
            basePaths.Clear();
            banks.Clear();
            posted.Clear();
        };
    }

    public static AKRESULT AddBasePath(string basePath)
    {
        basePaths.Add(basePath);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT LoadBank(string bankName, out uint bankID)
    {
        bankID = GetIDFromString(bankName);
        string path = basePaths.Select(p => Path.Combine(p, bankName)).FirstOrDefault(File.Exists);
        if (path == null)
        {
            return AKRESULT.AK_FileNotFound;
        }
        banks[bankID] = new HashSet<string>(File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")));
        return AKRESULT.AK_Success;
    }

    // The playing id, or 0 when no loaded bank holds the event.
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (!banks.Values.Any(b => b.Contains(eventName)))
        {
            return 0;
        }
        posted.Add((eventName, gameObject));
        return nextPlayingId++;
    }

    // FNV-1 hash of the lower-case name, as the sound engine names its ids.
    public static uint GetIDFromString(string name)
    {
        uint hash = 2166136261;
        foreach (char c in name.ToLowerInvariant())
        {
            hash = (hash * 16777619) ^ c;
        }
        return hash;
    }
}

public class AkGameObj : MonoBehaviour
{
}

public class AkEvent : MonoBehaviour
{
}
