/*
 * Puts the localized string for stringId into a UI Text at Start, and again whenever Strings.Init
 * calls UpdateText after a language change.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextUpdater : MonoBehaviour
{
    [SerializeField]
    [HideInInspector]
    int stringId;

    [SerializeField]
    Text target;

    private void Reset()
    {
        if (target == null)
        {
            target = gameObject.GetComponent<Text>();
        }
    }

    private void Awake()
    {
        if (target == null)
        {
            target = gameObject.GetComponent<Text>();
        }

    }

    void Start()
    {
        UpdateText();
    }

    
    public void UpdateText()
    {
        // An id of zero or less, or an empty result, leaves the Text's existing content in place.
        if (target != null && stringId > 0)
        {
            string s = Strings.Get(stringId);
            if ( ! string.IsNullOrEmpty ( s ) )
            {
                target.text = s;
            }
        }
    }
}
