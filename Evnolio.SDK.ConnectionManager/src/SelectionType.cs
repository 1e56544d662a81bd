using System.ComponentModel;

namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// What a CAD host's selection stands for; the connection list offers the descriptions.
    /// </summary>
    public enum SelectionType
    {
        [Description("Data")]
        Data,

        [Description("Konstruktive Beschreibung")]
        KonstruktiveBeschreibung
    }
}
