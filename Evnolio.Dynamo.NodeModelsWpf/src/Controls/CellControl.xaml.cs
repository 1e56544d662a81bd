/*
 * Wraps a data-table cell description as a combobox entry, copying its id, label, description and
 * lock flag into the base item's properties when it is built.
 */
using Evnolio.SDK.DataTableAPI;

namespace Evnolio.Dynamo.NodeModelsWpf.Controls
{
    public class CellControl : ComboboxItem
    {
        CellInfo cellInfo;

        public CellInfo CellInfo
        {
            get
            {
                return cellInfo;
            }
        }

        public CellControl(CellInfo cellInfo) : base(cellInfo)
        {
            this.cellInfo = cellInfo;
            Id = CellInfo.CellId;
            ItemName = CellInfo.ClientMetadata.Label;
            Information = CellInfo.ClientMetadata.Description;
            IsReadOnly = CellInfo.ClientMetadata.Locked;
            // The base constructor turns the info label on, so it is switched off only when the
            // cell has no description.
            if (string.IsNullOrEmpty(Information))
            {
                InfoLabelVisibility = false;
            }
        }

        public CellControl() : base(null)
        {}

    }
}
