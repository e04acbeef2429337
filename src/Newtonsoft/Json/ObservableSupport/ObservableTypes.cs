/*
 * Change-notification contracts for collections and for properties about to change. The file also
 * holds the delegates that carry their event arguments, the action kinds for a collection change,
 * and a handler delegate for adding-new events.
 */
namespace Newtonsoft.Json.ObservableSupport
{
    public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);

    public interface INotifyCollectionChanged
    {
        event NotifyCollectionChangedEventHandler CollectionChanged;
    }

    public interface INotifyPropertyChanging
    {
        event PropertyChangingEventHandler PropertyChanging;
    }

    public enum NotifyCollectionChangedAction
    {
        Add,
        Remove,
        Replace,
        Move,
        Reset
    }

    public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);

    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
