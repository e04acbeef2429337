using App.Data;
using Unity.Components.Events;

namespace Localization
{
    /// <summary>
    /// Texts by id from the static data (texts, then dialogs; case ignored). A missing id gives the
    /// id itself. Without a Program's Init, the shipped static data loads on first use.
    /// </summary>
    public static class TextResources
    {
        private static StaticData _data;

        public static readonly WeakEvent TextsUpdated = new WeakEvent();

        public static bool IsReady
        {
            get { return Data != null; }
        }

        private static StaticData Data
        {
            get { return _data ?? (_data = Program.LoadStaticData()); }
        }

        public static void Init(StaticData data)
        {
            _data = data;
            TextsUpdated.Invoke();
        }

        public static string GetString(string id)
        {
            Text text;
            if (Data.TryGetText(id, out text) && text.en != null)
                return text.en;
            return id;
        }
    }
}
