/*
 * Shows one emotion with its icon, text and destiny title, plus an optional event preview picture.
 * OnInit keeps the preview component only when a preview picture is bound. Redraw fills everything
 * from the given emotion and destiny and passes the hard flag to the preview image lookup.
 */
using App.Data;
using App.Views;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

//Тут можно отобразить эмоцию или обычную, или хард
public class MetaGameEmotionWidget : BasicView
{
    [SceneBind("EmotionIcon")]        private Image _emotion;
    [SceneBind("EmotionIcon", true)]  private MetaPreviewEmotionIcon _emotionPreview;
    [SceneBind("EmotionText")]        private Text _emotionText;
    [SceneBind("DestinyText")]        private Text _destinyText;

    [SceneBind("EventPreviewPicture")]    private RawImage _previewPic;

    protected override void OnInit()
    {
        SceneBindContainer.BindObjects(this, transform);

        // Without a picture the preview component is destroyed; Unity then treats it as null, so
        // Redraw skips it.
        if (_previewPic != null)
            _emotionPreview.Init(_previewPic);
        else
            Destroy(_emotionPreview);
    }
    
    public void Redraw(Emotion emotion, DestinyData dest, bool isHardEmotion, bool hideDest = false)
    {
        _emotion.sprite = ActiveComponent._view.GetEmotionIcon(emotion);
        _emotionText.text = View.GetEmotionText(emotion);
        // hideDest swaps the title for the unknown text, but dest is still read below for its Id.
        _destinyText.text = hideDest ? View.GetUnknownText() : dest.TitleText;
        
        if (_emotionPreview != null)
            _emotionPreview.UpdateData(View.GetMetaEventResultImage(
                                                ActiveComponent._model.Stage.Event.Data, dest.Id, isHardEmotion));
    }
}
