/*
 * Keeps an Entry from holding more decimal places than MaxNumberOfDecimalPlaces. Once attached it
 * watches TextChanged, and when the text parses as a decimal that rounding would change, it drops
 * the last character.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace LanvoLixApp.Utilities;

public class LimitNumericDecimalPlacesBehavior : Behavior<Entry>
{
    public int MaxNumberOfDecimalPlaces { get; set; }

    protected override void OnAttachedTo(Entry bindable)
    {
        base.OnAttachedTo(bindable);
        // The handler stays subscribed until the behavior is detached, where the same handler is
        // removed.
        bindable.TextChanged += OnEntryTextChanged;
    }

    protected override void OnDetachingFrom(Entry bindable)
    {
        base.OnDetachingFrom(bindable);
        bindable.TextChanged -= OnEntryTextChanged;
    }
    private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
    {
        var entry = sender as Entry;
        if (entry == null)
        {
            return;
        }
        
        decimal parsedValue;
        // Text that does not parse is left alone, and it is parsed with the current culture's
        // separators.
        if (Decimal.TryParse(entry.Text, out parsedValue))
        {
            // With 2 places, "1.234" rounds to 1.23 and loses its last character. Decimal equality
            // compares values, so "1.230" is kept. The new text raises TextChanged again and is
            // checked once more.
            if (decimal.Round(parsedValue, MaxNumberOfDecimalPlaces) != parsedValue) //invalid value
            {
                //remove last character
                entry.Text = entry.Text.Remove(entry.Text.Length - 1);
            }
        }
    }
}
