/*
 * Event data that carries the single item chosen by a selection.
 */
namespace БК {
    using System;

    public class ItemSelectedEventArgs<T>: EventArgs {
        public T SelectedItem { get; set; }

        public ItemSelectedEventArgs(T item) {
            SelectedItem = item;
        }
    }
}
