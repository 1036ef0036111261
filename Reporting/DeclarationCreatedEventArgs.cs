/*
 * Carries the numbered page list to DeclarationCreated handlers. It holds the initializer's own
 * list object, not a copy.
 */
using System;
using System.Collections.Generic;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Предоставляет данные для события <see cref="DeclarationInitializer.DeclarationCreated"/>
    /// </summary>
    public class DeclarationCreatedEventArgs : EventArgs
    {
        public List<PageVisual> Pages { get; private set; }

        public DeclarationCreatedEventArgs(List<PageVisual> pages)
        {
            Pages = pages;
        }
    }
}
