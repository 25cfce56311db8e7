/*
 * Keeps a static id-to-text cache with the same Init and Get shape as Strings, but loads no file.
 * Init creates or empties the cache and, on a language change, makes every TextUpdater refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class StringsAsset : ScriptableObject
{
    static int activeLang = 0;
    static Dictionary<int, string> cache;

    public static void Init(int lang)
    {
        if (activeLang != lang)
        {
            activeLang = lang;
            if (cache == null)
                cache = new Dictionary<int, string>();
            else
                cache.Clear();
            
            TextUpdater[] txts = UnityEngine.Object.FindObjectsOfType<TextUpdater>();

            for (int i = 0; i < txts.Length; i++)
            {
                txts[i].UpdateText();
            }

        }
        else if (cache == null)
        {
            cache = new Dictionary<int, string>();
            
        }
    }


    public static string Get(int id)
    {
        if (cache == null)
        {
            Init(0);
        }

        string s = string.Empty;
        if (cache.TryGetValue(id, out s))
        {
            return s;
        }

        // Unlike Strings.Get, a missing id is logged as an error before the empty string is
        // returned.
        Debug.LogErrorFormat("No string found for: {0} ", id);
        
        return string.Empty;
    }
}
