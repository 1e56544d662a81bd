using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace Evnolio.SDK.ConnectionManager
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        { 
            // The collection listens to itself, so item handlers follow every add, remove and
            // replace.
            CollectionChanged += OnCollectionChanged;
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Voeg een handler toe aan de gewijzigde lijstpropertyChanged indien mogelijk.
            AddOrRemoveListToPropertyChanged(e.NewItems, true);

            //Verwijder de handler uit de oude lijstpropertyChanged indien mogelijk.
            AddOrRemoveListToPropertyChanged(e.OldItems, false);
        }

        /// <summary>
        /// A reset carries no old items, so the handlers are taken off the items before they go.
        /// </summary>
        protected override void ClearItems()
        {
            AddOrRemoveListToPropertyChanged(this.ToList(), false);
            base.ClearItems();
        }

        void AddOrRemoveListToPropertyChanged(IList list, bool add)
        {
            if (list != null)
                foreach (INotifyPropertyChanged item in list.OfType<INotifyPropertyChanged>())
                    if (add) item.PropertyChanged += ListItemPropertyChanged;
                    else item.PropertyChanged -= ListItemPropertyChanged;
        }

        void ListItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnListItemChanged(sender, e);
        }

        void OnListItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any item property change is reported as a Move of that item from index 0 to 0. The
            // indices are not its position.
            if (ListItemChanged != null)
                ListItemChanged(this,
                                new NotifyCollectionChangedEventArgs(
                                    NotifyCollectionChangedAction.Move,
                                    sender, 0, 0));
        }

        /// <summary>
        /// Listeners are kept out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler ListItemChanged;
    }
}
