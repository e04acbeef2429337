/*
 * Plays a typed-out intro and then two rising counters. Start runs as a coroutine: it types the
 * Text content, then the pattern formatted with zero counters, one character every CharLength
 * seconds. It then clears Text, shows the Image with its search animation and sets _active. From
 * then on, Update moves both counters toward their targets and writes them through the pattern.
 * Once both arrive, the animation switches to idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InfoWidgetView : MonoBehaviour
{
    public Text Text;
    
    public Text FormattedText;
    private string _pattern;
    
    public Image Image;
    
    public int FirstValue = 50;

    private long _sv;
    /// <summary>
    /// Defaults to 86,000,000,000; Start raises it by a random amount of up to 1%.
    /// </summary>
    public long SecondValue = 86000L * 1000000;
    
    public float CharLength = 0.1f;
    
    public float CountersFillingTime = 3.0f;

    private float _fv;

    private bool _active = false;
    
    IEnumerator Start()
    {
        string st = Text.text;
        SecondValue = SecondValue + (long) (Random.value * (SecondValue / 100));

        Image.enabled = false;
        _pattern = FormattedText.text;
        // Both counters are still zero here, so the typed text shows the pattern with zeros.
        var ot = string.Format(this._pattern, _fv, _sv);
        
        FormattedText.text = string.Empty;
        Text.text = string.Empty;

        foreach (var c in st)
        {
            Text.text += c;
            yield return new WaitForSeconds(CharLength);
        }

        foreach (var c in ot)
        {
            FormattedText.text += c;
            yield return new WaitForSeconds(CharLength);
        }
        
        Text.text = string.Empty;
        
        Image.enabled = true;
        
        Image.GetComponent<Animator>().Play("search");
        
        _active = true;
    }

    private void Update()
    {
        if (!_active) return;
        
        // Each second moves a counter by its target divided by CountersFillingTime, so both take
        // about that long; for example, FirstValue 50 over 3 seconds moves about 16.7 per second.
        _sv = UnityUtils.MoveTowards(_sv, SecondValue, (long) System.Math.Round(Time.deltaTime * SecondValue / CountersFillingTime));
        _fv = Mathf.MoveTowards(_fv, this.FirstValue, Time.deltaTime * FirstValue / CountersFillingTime);

        FormattedText.text = string.Format(_pattern, Mathf.RoundToInt(_fv), _sv);

        // _fv is compared after rounding, the same rounded value that is displayed.
        if (_sv == SecondValue && Mathf.RoundToInt(_fv) == FirstValue)
        {
            _active = false;
            Image.GetComponent<Animator>().Play("idle");
        }
    }
}
