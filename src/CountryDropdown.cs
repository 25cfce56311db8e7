/*
 * Fills the Dropdown beside it with countries (the first entry: none) and reads or sets the choice
 * by country code.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountryDropdown : MonoBehaviour
{
    static readonly string[,] CountryList =
    {
        { "", "-" }, { "AU", "Australia" }, { "BR", "Brazil" }, { "CA", "Canada" }, { "DE", "Germany" },
        { "ES", "Spain" }, { "FR", "France" }, { "GB", "United Kingdom" }, { "IN", "India" }, { "NG", "Nigeria" },
        { "NL", "Netherlands" }, { "US", "United States" }, { "ZA", "South Africa" }
    };

    Dropdown dropdown;

    // Filled on first use: the profile page holding it may not have been shown yet.
    Dropdown Filled()
    {
        if (dropdown != null)
        {
            return dropdown;
        }
        dropdown = GetComponent<Dropdown>();
        dropdown.options.Clear();
        for (int i = 0; i < CountryList.GetLength(0); i++)
        {
            dropdown.options.Add(new Dropdown.OptionData(CountryList[i, 1]));
        }
        return dropdown;
    }

    public void SetSelectedCountry(string code)
    {
        Filled().value = 0;
        for (int i = 0; i < CountryList.GetLength(0); i++)
        {
            if (CountryList[i, 0] == code)
            {
                dropdown.value = i;
            }
        }
        dropdown.RefreshShownValue();
    }

    public string GetSelectedCountryCode()
    {
        return CountryList[Filled().value, 0];
    }
}
