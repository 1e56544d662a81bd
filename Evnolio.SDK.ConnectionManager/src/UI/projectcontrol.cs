/*
 * Wraps a Project as a combobox item, copying its name, read-only flag and id, and showing its
 * creator and updated date as the information text.
 */
using Evnolio.SDK.Types;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public class ProjectControl : ComboboxItem
    {
        private Project project;
        public Project Project
        {
            get { return project; }
        }

        public ProjectControl(Project project) : base(project)
        {
            this.project = project;
            ItemName = Project.Name;
            IsReadOnly = Project.IsReadOnly;
            Id = Project.Id;
            // ToShortDateString formats the date with the current culture.
            Information = string.Format("{0} - {1}", this.Project.Creator,
                this.Project.UpdatedDate.ToShortDateString());
        }

        /// <summary>
        /// Builds an item with no project: nothing is copied and Project stays null.
        /// </summary>
        public ProjectControl() : base(null)
        {
        }
    }
}
