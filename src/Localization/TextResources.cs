using App.Data;
using Unity.Components.Events;

namespace Localization
{
    /// <summary>
    /// Texts by id from the static data (texts, then dialogs; case ignored). A missing id, or any id
    /// before Init, gives the id itself.
    /// </summary>
    public static class TextResources
    {
        private static StaticData _data;

        public static readonly WeakEvent TextsUpdated = new WeakEvent();

        public static bool IsReady
        {
            get { return _data != null; }
        }

        public static void Init(StaticData data)
        {
            _data = data;
            TextsUpdated.Invoke();
        }

        public static string GetString(string id)
        {
            if (_data != null && _data.TryGetText(id, out var text) && text.en != null)
                return text.en;
            return id;
        }
    }
}
