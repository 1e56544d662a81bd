/*
 * Declares the UI's error categories, each with a display text in a Description attribute, and the
 * handler signatures for selection changes and the add-connection click, which receive only their
 * event args and no sender.
 */
using System.ComponentModel;
using System.Security.RightsManagement;
using Evnolio.SDK.ConnectionManager;
using Evnolio.SDK.UI.Controls;

namespace Evnolio.SDK.UI
{
    /// <summary>
    /// Descriptions are the display texts; GetValueFromDescription maps them back, so changing one
    /// breaks stored or typed-in text.
    /// </summary>
    public enum ErrorType
    {
        [Description("Unsupported values")]
        UnsupportedValue,

        [Description("Deserialization errors")]
        DeserializationError,

        /// <summary>
        /// The apostrophe here is U+2019, not ASCII, so text typed with a plain apostrophe differs
        /// from this string.
        /// </summary>
        [Description("The primitive doesn’t have an associated geometry")]
        PrimitiveWithoutGeometry
    }

    /// <summary>
    /// These two handler types are internal, so only this assembly can use them, while the two
    /// below are public.
    /// </summary>
    internal delegate void ConnectionManagerSelectedItemChangedEventHandler(ConnectionManagerSelectedItemChangedEventArgs e);
    internal delegate void KeyManagerSelectedItemChangedEventHandler(KeyManagerSelectedItemChangedEventArgs e);
    public delegate void ActiveConnectionSelectionChangedEventHandler(ActiveConnectionSelectionChangedEventArgs e);
    public delegate void AddConnectionClickEventHandler(AddConnectionEventArgs e);
}
