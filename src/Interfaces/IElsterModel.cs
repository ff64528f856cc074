/*
 * Model behind the send-list grid: a hierarchical data source, plus command and data refresh.
 */
namespace Elrovia.Elster.Versendeliste.Interfaces
    {
    using Basis.Windows.Forms.Browser;

    public interface IElsterModel
        {
        DataGridSourceHierarchical DataSource { get; }

        void UpdateCommands();

        void Refresh();
        }
    }
