// Stand-in for the host grid's appearance rules (the host program is not here).
using System.Drawing;

namespace Basis.Windows.Forms.Browser
{
    public enum AppearanceObjective
    {
        Cell,
        Row
    }

    public interface IAppearanceRule
    {
        Color? BackColor { get; }

        Color? ForeColor { get; }

        bool? FontBold { get; }

        bool? StrikeThrough { get; }

        AppearanceObjective Objective { get; }

        string ObjectiveCellKey { get; }

        bool MeetsCriteria(DataGridRow row);
    }

    /// <summary>
    /// Styles the whole row when the text of a cell equals a value.
    /// </summary>
    public class AppearanceRuleCellValue : IAppearanceRule
    {
        private readonly string _CellKey;
        private readonly string _Value;

        public AppearanceRuleCellValue(string cellKey, string value)
        {
            _CellKey = cellKey;
            _Value = value;
        }

        public Color? BackColor { get; set; }

        public Color? ForeColor
        {
            get { return null; }
        }

        public bool? FontBold
        {
            get { return null; }
        }

        public bool? StrikeThrough
        {
            get { return null; }
        }

        public AppearanceObjective Objective
        {
            get { return AppearanceObjective.Row; }
        }

        public string ObjectiveCellKey
        {
            get { return null; }
        }

        public bool MeetsCriteria(DataGridRow row)
        {
            return row.Cells.TryGetValue(_CellKey, out DataGridRowCell cell) && cell.Text == _Value;
        }
    }
}
