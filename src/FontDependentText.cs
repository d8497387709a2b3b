/*
 * Holds a TextMeshProUGUI reference, either fetched lazily from the same object or assigned from
 * outside, and calls UpdateText when the object wakes.
 */
using RotaryHeart.Lib.SerializableDictionary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FontDependentText : MonoBehaviour
{
    private TextMeshProUGUI _cachedText;


    public TextMeshProUGUI Text
    {
        get
        {
            return _cachedText ?? (_cachedText = GetComponent<TextMeshProUGUI>());
        }
        set
        {
            _cachedText = value;
        }
    }

    private void Awake()
    {
        Text = GetComponent<TextMeshProUGUI>();
        UpdateText();
    }

    public void UpdateText()
    {

    }

}
