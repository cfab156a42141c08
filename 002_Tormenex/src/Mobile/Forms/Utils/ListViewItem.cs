/*
 * Pairs a content value with a selection flag for list display; the non-generic form holds content
 * of any type.
 */
using System.ComponentModel;
using PropertyChanged;

namespace Tormenex.Mobile.Forms.Utils
{
    public class ListViewItem : ListViewItem<object>
    {
        public ListViewItem() { }
    }

    public class ListViewItem<T> : INotifyPropertyChanged
    {
        public bool IsSelected { get; set; }

        public T Content { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
