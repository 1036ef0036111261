/*
 * Keeps a process-wide, reference-counted list of addresses and pushes copies of it to address
 * browsers that opt in through an attached property. Adding an address that is already listed only
 * raises its count, and removing it lowers the count, dropping the entry at zero. New entries are
 * checked through CladrBrowser.CheckAddress and raise AddressesChanged. Each subscribed browser's
 * handler replaces its Адреса with a fresh snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Windows;
using System.Windows.Threading;
using CladrBrowser;
using Cladr;

namespace БК
{
    public static class AddressList
    {
        /// <summary>
        /// Each pair holds an address and how many times it was added. Every access inside this
        /// class's methods locks on this list.
        /// </summary>
        static readonly List<System.ObjectModel.DataProcessing.Tuple<ИнтерфейсАдреса, int>> Addresses;

        static AddressList()
        {
            Addresses = new List<System.ObjectModel.DataProcessing.Tuple<ИнтерфейсАдреса, int>>();
        }

        /// <summary>
        /// Setting the flag to true on a CladrBrowser gives it the current addresses and attaches a
        /// handler. Setting it to false attaches nothing, and an existing handler detaches itself
        /// on the next event.
        /// </summary>
        public static readonly DependencyProperty AddressesChangedSubscribeProperty = DependencyProperty.RegisterAttached("AddressesChangedSubscriber", typeof(bool), typeof(AddressList), new PropertyMetadata(false, new PropertyChangedCallback((DependencyObject o, DependencyPropertyChangedEventArgs args) =>
        {
            Cladr.CladrBrowser cb = o as Cladr.CladrBrowser;
            if (cb == null || !(bool)args.NewValue)
                return;
            cb.Адреса = Addresses.Select(a => a.Item1).ToList();
            // Обработчик не удерживает поле адреса и отписывается, когда поля нет или подписка снята
            var ссылка = new WeakReference(cb);
            // The handler is declared before it is assigned so the lambda can refer to itself when
            // unsubscribing.
            Action handler = null;
            handler = () =>
                {
                    var browser = ссылка.Target as Cladr.CladrBrowser;
                    if (browser == null || !GetAddressesChangedSubscribe(browser))
                    {
                        AddressesChanged -= handler;
                        return;
                    }
                    browser.Адреса = Addresses.Select(a => a.Item1).ToList();
                };
            AddressesChanged += handler;
        })));

        public static bool GetAddressesChangedSubscribe(UIElement element)
        {
            return (bool)element.GetValue(AddressesChangedSubscribeProperty);
        }

        public static void SetAddressesChangedSubscriber(UIElement element, bool value)
        {
            element.SetValue(AddressesChangedSubscribeProperty, value);
        }

        public static Action AddressesChanged;

        private static void AddressesChangedInvoker() // метод для вызова делегата
        {
            // Reading the delegate into a local means an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            Action handler = AddressesChanged;
            if (handler != null)
                handler();
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it without holding the lock.
        /// </summary>
        public static List<ИнтерфейсАдреса> GetAddresses()
        {
            lock (Addresses)
                return Addresses.Select(a => a.Item1).ToList();
        }

        public static void ClearAddresses()
        {
            lock (Addresses)
            {
                Addresses.Clear();
            }
        }

        public static void AddAddressIfNotExists(ИнтерфейсАдреса address)
        {
            if (address == null || address.IsEmpty)
                return;
            bool added = false;
            lock (Addresses)
            {
                // Matching uses Адрес.Equals, not reference equality. For example, adding an equal
                // address twice gives one entry with count 2.
                var sameAddresses = Addresses.Where(a => Адрес.Equals(a.Item1, address)).ToList();
                sameAddresses.ForEach(a => a.Item2++);
                if (sameAddresses.Count == 0)
                {
                    Addresses.Add(new System.ObjectModel.DataProcessing.Tuple<ИнтерфейсАдреса, int>(address, 1));
                    added = true;
                }
            }
            // The check and the event run after the lock is released, and only for a new entry.
            if (added)
            {
                Cladr.CladrBrowser.CheckAddress(address, null, true, Dispatcher.CurrentDispatcher);
                AddressesChangedInvoker();
            }
        }

        /// <summary>
        /// Removing that count-2 entry once leaves count 1. A second removal reaches 0 and deletes
        /// it. Without callPropertyChanged, subscribers are not told.
        /// </summary>
        public static void RemoveAddress(ИнтерфейсАдреса address, bool callPropertyChanged = false)
        {
            int removed = 0;
            lock (Addresses)
            {
                var sameAddresses = Addresses.Where(a => Адрес.Equals(a.Item1, address)).ToList();
                sameAddresses.ForEach(a =>
                    {
                        a.Item2--;
                        if (a.Item2 == 0)
                        {
                            Addresses.Remove(a);
                            removed++;
                        }
                    });
            }
            if (callPropertyChanged && removed > 0)
                AddressesChangedInvoker();
        }

        public static void Revert(ИнтерфейсАдреса drop, ИнтерфейсАдреса revert)
        {
            // The lock is reentrant, so the nested calls take it again on the same thread. The
            // revert's change event fires while this lock is still held.
            lock (Addresses)
            {
                if (drop != null)
                    RemoveAddress(drop);
                if (revert != null)
                    AddAddressIfNotExists(revert);
            }
        }
    }
}
