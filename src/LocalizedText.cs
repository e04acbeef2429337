using UnityEngine;
using UnityEngine.UI;
using Localization;

/// <summary>
/// Attach this script to a text component with an unlocalized, english text, and it will be localized
/// </summary>
[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour
{
	public string ID;
    Text _text;
    public Text Text { get { return _text; } }
	
    bool _inited;

	void Awake()
	{
        Init();
	}

    public void Init()
    {
        if (_inited)
            return;

        _text = GetComponent<Text>();
		// _inited stays false here, so OnDestroy will not try to unsubscribe.
		if (_text == null) { Destroy(this); return; }

            // An empty ID falls back to the label's authored text, which then serves as the key.
            if (string.IsNullOrEmpty(ID))
                ID = _text.text;

        TextResources.TextsUpdated.AddListener(SetText);

        _inited = true;
        // If resources are not ready yet, the TextsUpdated listener sets the text once they are.
        if(TextResources.IsReady)
            SetText();

	}

    void SetText()
    {
        _text.text = TextResources.GetString(ID);
    }

	void OnDestroy()
	{
        if (_inited)
            TextResources.TextsUpdated.RemoveListener(SetText);
	}
}
