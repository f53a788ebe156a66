/*
 * Gets or sets the current language and raises events when the language or keyboard layout
 * changes.
 */
using System;

namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface ILanguageManager
    {
        event Action<string> LanguageChange;

        event Action<int> KeyboardLayoutChange;

        string CurrentLanguage { get; set; }
    }
}
