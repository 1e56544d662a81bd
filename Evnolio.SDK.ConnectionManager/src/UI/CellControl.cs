/*
 * Wraps a CellInfo as a combobox entry by copying its id, label, description and locked flag into
 * the entry's display properties. The info label is hidden when there is no description. The
 * parameterless constructor leaves the context null.
 */
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public class CellControl : ComboboxItem
    {
        private CellInfo cellInfo;
        public CellInfo CellInfo
        {
            get { return cellInfo; }
        }
        public CellControl(CellInfo cellInfo)
            : base(cellInfo)
        {
            this.cellInfo = cellInfo;
            Id = CellInfo.CellId;
            ItemName = CellInfo.ClientMetadata.Label;
            Information = CellInfo.ClientMetadata.Description;
            IsReadOnly = CellInfo.ClientMetadata.Locked;
            if (string.IsNullOrEmpty(Information))
                InfoLabelVisibility = false;
        }

        public CellControl() : base(null) { }
    }
}
