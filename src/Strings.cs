/*
 * Loads interface text by numeric id from Resources text files. A lookup file at strings/strings
 * maps each language number to a file name. Init reads that file once; then, for a new language,
 * it empties the cache, fills it from that language's file and makes every TextUpdater refresh.
 * Get triggers Init(0) on first use and returns an empty string for unknown ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class Strings
{
    //unities start id's
    public const int _Loading = 1;
    public const int _Connecting = 2;
    public const int _PlsWait = 3;

    //latter deal with house keeping
    public const int _OK = 900;
    public const int _Cancel = 901;
    public const int _Close = 902;
    public const int _Exit = 903;

    static int activeLang = 0;
    
    static Dictionary<int, string> langFiles;
    static Dictionary<int, string> cache;
 

    public static void Init(int lang)
    {
        if (langFiles == null)
        {
            langFiles = new Dictionary<int, string>();
            TextAsset ta = Resources.Load<TextAsset>("strings/strings");
            // Lines are split on carriage returns only, so each piece after the first may begin
            // with a newline; SplitIdAndString trims it away.
            string[] asLines = ta.text.Split('\r');

            foreach (string s in asLines)
            {
                if (s == null)
                    continue;
                int id = 0;
                string str = s;
                if (SplitIdAndString(ref id, ref str))
                {
                    if (!langFiles.ContainsKey(id))
                        langFiles.Add(id, str);
                    else
                        Debug.LogErrorFormat("langFiles already contains a string with id: {0}", id);
                }
             }
        }

        if (activeLang != lang)
        {
            activeLang = lang;
            if (cache == null )
                cache = new Dictionary<int, string>();
            else 
                cache.Clear();
            
            string l = "default";
            if (langFiles.TryGetValue(lang, out l))
            {
                LoadLanguageFile(l);
            }

            TextUpdater[] txts = UnityEngine.Object.FindObjectsOfType<TextUpdater>();

            for (int i = 0; i < txts.Length; i++)
            {
                txts[i].UpdateText();
            }
     
       }
       else if (cache == null)
        {
            // Reached only when lang equals activeLang and nothing has been loaded yet; this loads
            // the file named default directly.
            cache = new Dictionary<int, string>();
            LoadLanguageFile("default");
        }
    }

    
    public static string Get(int id)
    {
        if (cache == null)
        {
            Init(0);
        }

        string s = string.Empty;
        if ( cache.TryGetValue(id, out s))
        {
                return s;
        }
            
        return string.Empty;
    }

    static void LoadLanguageFile(string lang)
    {
        TextAsset ta = Resources.Load<TextAsset>("strings/" + lang );
        
        if (ta == null)
        {
            // A missing file leaves the cache as it was, which is empty after Init has cleared it.
            Debug.LogErrorFormat("Could not load language file: {0}", lang);
            return;
        }

        string[] asLines = ta.text.Split('\r');

        foreach (string s in asLines)
        {
            if (s == null)
                continue;
            int id = 0;
            string str = s;
            if (SplitIdAndString(ref id, ref str))
            {
                if (!cache.ContainsKey(id))
                    cache.Add(id, str);
                else
                    Debug.LogErrorFormat("Cache already contains a string with id: {0}", id);
            }
        }
    }

    /// <summary>
    /// Parses one line as an id, a space and the text. Example: a line holding a leading newline
    /// and then 12 Hello world trims to 12 Hello world, splits at index 2, and gives id 12 with the
    /// text Hello world. The line is rejected if it is blank, has no space, starts with #, or has a
    /// first word that is not a number.
    /// </summary>
    static bool SplitIdAndString(ref int id, ref string s)
    {
        s = s.Trim();
        if (s.Length == 0)
        {
            return false;
        }

        int idx = s.IndexOf(' ');
        if (idx < 0)
        {
            return false;
        }

        string sNum = s.Substring(0, idx);

        if (sNum.StartsWith("#"))
        {
            return false;
        }

        if (!int.TryParse(sNum, out id))
        {
            return false;
        }

        if (s.Length <= (idx + 1))
        {
            return false;
        }

        s = s.Substring(idx + 1);

        return true;
    }
}
