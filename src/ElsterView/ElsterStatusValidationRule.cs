/*
 * Colours a grid cell by order status. For each row the grid calls MeetsCriteria, which reads the
 * status from the source cell, looks up its colour and stores it in BackColor. The grid then
 * applies that colour to the cell named by ObjectiveCellKey. Fore colour, bold and strike-through
 * return null, so they stay unchanged.
 */
using Basis.Windows.Forms.Browser;
using System;
using System.Collections.Generic;
using System.Drawing;
using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste.ElsterView
{
    internal class ElsterStatusValidationRule : IAppearanceRule
    {
        private readonly Dictionary<Status, Color> _Dictionary;
        private readonly string _ObjectiveCellKey;
        private readonly string _SourceCellKey;

        public ElsterStatusValidationRule(string objectiveCellKey, string sourceCellKey)
        {
            _ObjectiveCellKey = objectiveCellKey;
            _SourceCellKey = sourceCellKey;
            // Several statuses share a colour: the three Bescheid states are light sky blue, and
            // Versendefehler and Sendeabbruch are both light pink.
            _Dictionary = new Dictionary<Status, Color>
            {
                { Status.Angelegt, Color.LightYellow },
                { Status.Versendefehler, Color.LightPink},
                { Status.Freigegeben, Color.LightGreen},
                { Status.Gesendet, Color.LightGray},                
                { Status.Bescheid, Color.LightSkyBlue},
                { Status.BescheidImportieren, Color.LightSkyBlue},
                { Status.Bescheiddruck, Color.LightSkyBlue },
                { Status.Sendeabbruch, Color.LightPink}
            };
        }

        public Color? BackColor 
        { 
            get; private set; 
        }

        public Color? ForeColor
        {
            get { return null; }
        }

        public bool? FontBold
        {
            get { return null; }
        }

        public bool MeetsCriteria(DataGridRow row)
        {
            // The cell value is parsed from its text, so it must be an enum member name or number;
            // any other text makes Enum.Parse throw.
            object status = Enum.Parse(typeof(Status), row.Cells[SourceCellKey].Value.ToString());

            if (status == null)
            {
                BackColor = null;
                return false;
            }

            // A status with no entry in the map above makes the indexer throw
            // KeyNotFoundException.
            BackColor = _Dictionary[(Status)status];
            return true;
        }

        public AppearanceObjective Objective
        {
            get { return AppearanceObjective.Cell; }
        }

        public string ObjectiveCellKey
        {
            get { return _ObjectiveCellKey; }
        }

        private string SourceCellKey
        {
            get { return _SourceCellKey; }
        }

        public bool? StrikeThrough
        {
            get { return null; }
        }
    }
}
