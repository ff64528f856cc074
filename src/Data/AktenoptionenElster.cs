/*
 * Loads one employee's ELSTER file options and answers, per case type, whether an imported filing
 * gets a post-book entry. The constructor only stores the settings and the employee id. The first
 * use of Optionen runs the stored procedure once and caches the map from option name to option.
 * Every later question uses that stored map, so options changed in the database afterwards are not
 * seen by this instance.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Elrovia.Elster.MicroKernel.Contract;
using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste.Data
{
    /// <summary>
    /// The ELSTER file options of an employee (rows Name/Value of TAX_ElsterSettings_Get), read
    /// once on first use.
    /// </summary>
    public class AktenoptionenElster
    {
        /// <summary>
        /// Per case type: "…Postbucheintrag.&lt;case code&gt;" = true asks for a post-book entry.
        /// </summary>
        private const string OptionPostbucheintrag = "DRAVABEX.Akte.Options.Elster.Postbucheintrag.";

        private readonly ElroviaSettings _Settings;
        private readonly int _MitId;
        /// <summary>
        /// Null until the first lookup; after that the cached map, which is not read again even
        /// when it is empty.
        /// </summary>
        private Dictionary<string, OptionElement> _Optionen;

        public AktenoptionenElster(ElroviaSettings settings, int mitId)
        {
            _Settings = settings;
            _MitId = mitId;
        }

        /// <summary>
        /// Whether an imported filing of this case type gets a post-book entry.
        /// </summary>
        public bool SollPostbucheintragErzeugen(Unterfallart fallart)
        {
            OptionElement option;
            // The key is the prefix plus the enum's integer value, so a case value of 5 looks up
            // "…Postbucheintrag.5"; a missing key gives false, as does an option whose ToBool is
            // false.
            return Optionen.TryGetValue(OptionPostbucheintrag + (int)fallart, out option) && option.ToBool();
        }

        private Dictionary<string, OptionElement> Optionen
        {
            get
            {
                if (_Optionen == null)
                {
                    _Optionen = LeseOptionen();
                }

                return _Optionen;
            }
        }

        private Dictionary<string, OptionElement> LeseOptionen()
        {
            var optionen = new Dictionary<string, OptionElement>();

            using (var connection = new SqlConnection(_Settings.ConnectionString))
            using (var command = new SqlCommand("TAX_ElsterSettings_Get", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@EmployeeId", _MitId);
                connection.Open();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Rows whose Name is null or not a string are skipped; when a Name
                        // repeats, the last row's Value wins; Value is kept as the raw reader
                        // object.
                        string name = reader["Name"] as string;
                        if (name != null)
                        {
                            optionen[name] = new OptionElement { Key = name, Value = reader["Value"] };
                        }
                    }
                }
            }

            return optionen;
        }
    }
}
