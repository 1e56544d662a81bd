/*
 * Pairs a Project with one of its CellInfo entries; ToString yields the cell's client-metadata
 * label, or the default object text when Cell is null.
 */
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;

namespace Evnolio.Dynamo
{
    public class CellWrapper
    {
        public Project Project { get; private set; }
        public CellInfo Cell { get; private set; }

        public CellWrapper(Project project, CellInfo cell)
        {
            Project = project;
            Cell = cell;
        }

        public override string ToString()
        {
            // target the label to display in the dropdown list
            return Cell == null ? base.ToString() : Cell.ClientMetadata.Label;
        }
    }
}
