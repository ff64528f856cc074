/*
 * Property-panel page that shows and edits two integer properties of a work item, the tax type
 * (Unterfallart) and the status, through two drop-down lists. Setting PropertyContainer first
 * fills the lists (SetTexts) and then selects the stored values (SetValues). Persist writes the
 * selections back into the same container. A ChangeMonitorProvider watches both lists; its
 * changed-control count drives DataChanged, and each change of that count raises OnViewChanged.
 * Which tax types are offered depends on the ASP flag passed to the constructor and on the
 * application's setup type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Basis.Tools;
using Basis.Tools.EnumExtension;
using Elrovia.Elster.MicroKernel;
using Elrovia.Elster.Versendeliste.Constants;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Framework.Library.WorkItemProperties;

namespace Elrovia.Elster.Versendeliste.DocumentProperties {
    /// <summary>
    /// Control zum Anzeigen von Daten
    /// </summary>
    internal class GeneralPropertiesView : PropertyView {
        /// <summary>
        /// Fixed at construction; when true, SetTexts limits the tax types to EBilanz, DiFin and
        /// Sonstige.
        /// </summary>
        private bool _ASPMandant; // Flag, ob ASP-Mandant oder nicht


        #region Membervariablen

        /// <summary>
        /// Set only through the PropertyContainer property; while it is null, SetValues and Persist
        /// do nothing.
        /// </summary>
        private PropertyContainer _PropertyContainer;

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="istASPMandant">Flag, ob es sich um ein ASP-Mandanten handelt oder nicht.</param>
        public GeneralPropertiesView(bool istASPMandant) {
            _ASPMandant = istASPMandant;
            InitializeComponent();
        }

        #endregion

        #region Überschriebene Eigenschaften

        /// <summary>
        /// Key für Lokalisierung.
        /// </summary>
        public override string PageKey {
            get { return Resources.PropertyPageGeneral; }
        }

        /// <summary>
        /// Holt oder setzt den PropertyContainer.
        /// </summary>
        public override PropertyContainer PropertyContainer {
            get {
                return _PropertyContainer;
            }
            set {
                // The order matters: both lists need their DataSource before SetValues can select
                // entries by key.
                _PropertyContainer = value;
                SetTexts();
                SetValues();
            }
        }

        /// <summary>
        /// Gruppe in der Eigenschaftenleiste
        /// </summary>
        public override global::Elrovia.Framework.Library.WorkItemProperties.PropertyGroupNames Group {
            get { return global::Elrovia.Framework.Library.WorkItemProperties.PropertyGroupNames.Core; }
        }

        /// <summary>
        /// Zeigt an, ob im Dialog änderungen gemacht wurden, die gesichert werden müssen.
        /// </summary>
        public override bool DataChanged {
            get {
                // Counts the controls the provider has marked as changed; zero means there is
                // nothing to save.
                return changeMonitorProvider.ChangedControls.Count > 0;
            }
        }

        /// <summary>
        /// Sichert Steuerart und Status in den PropertyContainer.
        /// </summary>
        public override bool Persist() {
            // Always returns true; without a container nothing is written.
            if (_PropertyContainer != null) {
                // A box without a selected entry (its stored value is not offered) keeps the stored
                // value.
                if (this.cboTaxType.SelectedValue != null)
                    GetOrCreateProperty(PropertyItemNames.TYPEPROPERTY, 0).Value = (int)this.cboTaxType.SelectedValue;
                // SelectedValue is the dictionary key bound through ValueMember, so the cast
                // yields the enum value as an int.
                if (this.cboStatus.SelectedValue != null)
                    GetOrCreateProperty(PropertyItemNames.STATUSPROPERTY, 0).Value = (int)this.cboStatus.SelectedValue;
            }
            return true;
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Initialisiert die Eigenschaften
        /// </summary>
        private void SetValues() {
            if (_PropertyContainer == null) return;

            // Reading goes through GetOrCreateProperty, so a container lacking either property
            // gains it with value 0 even if Persist is never called.
            int? typeValue = GetOrCreateProperty(PropertyItemNames.TYPEPROPERTY, 0).Value;
            int? statusValue = GetOrCreateProperty(PropertyItemNames.STATUSPROPERTY, 0).Value;

            // Example: a stored status outside the seven offered entries leaves cboStatus without
            // a selection.
            cboTaxType.SelectedValue = typeValue;
            cboStatus.SelectedValue = statusValue;
        }

        /// <summary>
        /// Initialisiert die sprachabhängigen Texte.
        /// </summary>
        private void SetTexts() {
            Dictionary<int, string> types;
            // #issue 10848
            var unterfallArten =
                EnumExtensions.GetDescriptionMembers<Unterfallart>();

            // Three cases: without ASP, either all types or a filtered set, sorted by description
            // text. With ASP, only EBilanz, DiFin and Sonstige, in the enum's member order.
            if (!_ASPMandant) {
                // Sorts by the description text (Value), not by the enum number.
                var orderedTypes = from m in unterfallArten
                                   orderby m.Value
                                   select m;

                // Standalone setups keep only the nine members named in the switch: break reaches
                // the Add, and continue skips it.
                if (ReweApplicationSettings.GetSetupType() == SetupType.Standalone) {
                    types = new Dictionary<int, string>();

                    foreach (var unterfallart in orderedTypes) {
                        switch (unterfallart.Key) {
                            case Unterfallart.Unterfallart_Anmeldungssteuern:
                            case Unterfallart.Unterfallart_DauerFristverlängerung:
                            case Unterfallart.Unterfallart_SammelAnmeldung:
                            case Unterfallart.Unterfallart_ZusammenfassendeMeldung:
                            case Unterfallart.Unterfallart_USt_Umsatzsteuer: // #36863: Umsatzsteueranmeldung fehlt
                            case global::Elrovia.Elster.Versendeliste.Data.DataContract.Unterfallart.Unterfallart_EBilanz:
                            case Unterfallart.Unterfallart_DiFin:
                            case Unterfallart.Unterfallart_Offenlegung:
                            case Unterfallart.Unterfallart_Sonstige:
                                break;

                            default:
                                continue; // In der Sprachdatei nicht vorhandene Bezeichnungen ausfiltern.
                        }

                        types.Add((int)unterfallart.Key, unterfallart.Value);
                    }
                }
                else {
                    types = new Dictionary<int, string>();

                    foreach (var unterfallart in orderedTypes) {
                        types.Add((int)unterfallart.Key, unterfallart.Value);
                    }
                }
            }
            else if (ReweApplicationSettings.GetSetupType() == SetupType.Asp) {
                // This branch and the final else build the same three-entry list, so for an ASP
                // client the setup type changes nothing.
                types = new Dictionary<int, string>();

                foreach (var unterfallart in unterfallArten) {
                    switch (unterfallart.Key) {
                        case global::Elrovia.Elster.Versendeliste.Data.DataContract.Unterfallart.Unterfallart_EBilanz:
                        case Unterfallart.Unterfallart_DiFin:
                        case Unterfallart.Unterfallart_Sonstige:
                            types.Add((int)unterfallart.Key, unterfallart.Value);
                            break;
                    }
                }
            }
            else {
                types = new Dictionary<int, string>();

                foreach (var unterfallart in unterfallArten) {
                    switch (unterfallart.Key) {
                        case global::Elrovia.Elster.Versendeliste.Data.DataContract.Unterfallart.Unterfallart_EBilanz:
                        case Unterfallart.Unterfallart_DiFin:
                        case Unterfallart.Unterfallart_Sonstige:
                            types.Add((int)unterfallart.Key, unterfallart.Value);
                            break;
                    }
                }
            }

            // The BindingSource exposes the dictionary's KeyValuePair entries: Value is displayed,
            // and Key, the enum as int, becomes SelectedValue.
            cboTaxType.DisplayMember = "Value";
            cboTaxType.ValueMember = "Key";
            cboTaxType.DataSource = new BindingSource(types, null);

            // Only these seven Status members are offered, in this order, each labelled with its
            // Description() text.
            Dictionary<int, string> statuses = new Dictionary<int, string> {
                { (int)Status.NichtAngefordert, Status.NichtAngefordert.Description() },
                { (int)Status.VerfahrenAbbrechen, Status.VerfahrenAbbrechen.Description() },
                { (int)Status.AnnahmeDerNutzdatenBestaetigt, Status.AnnahmeDerNutzdatenBestaetigt.Description() }, 
                { (int)Status.Bestaetigt, Status.Bestaetigt.Description() },
                { (int)Status.VerfahrenAbbrechenFehlerhaft, Status.VerfahrenAbbrechenFehlerhaft.Description() },
                { (int)Status.NutzdatenAbgelehnt, Status.NutzdatenAbgelehnt.Description() },
                { (int)Status.Uebertragungsprotokollierung, Status.Uebertragungsprotokollierung.Description() },
            };


            cboStatus.DisplayMember = "Value";
            cboStatus.ValueMember = "Key";
            cboStatus.DataSource = new BindingSource(statuses, null);
        }

        /// <summary>
        /// Anlegen einer neuen Property.
        /// </summary>
        /// <typeparam name="T">Typ der Property.</typeparam>
        /// <param name="name">Name der Property.</param>
        /// <param name="value">Wert der Property.</param>
        /// <returns>Die Property.</returns>
        private PropertyElement<T> GetOrCreateProperty<T>(string name, T value) {
            // Looks up the property by name and type. On a miss, it adds a new element whose three
            // value slots all get the given default (0 from SetValues and Persist) and returns it,
            // so callers can read or assign Value.
            PropertyElement<T> result = _PropertyContainer.GetProperty<T>(name);
            if (result == null) {
                _PropertyContainer.Properties.Add(result = new PropertyElement<T>(name, string.Empty, value, value, value));
            }
            return result;
        }
        #endregion

        #region Eventhandler

        #region Dirty

        /// <summary>
        /// Auf Änderung der Dateieinstellungen reagieren.
        /// </summary>
        void changeMonitorProvider_AfterChangeCountChanged(object sender, System.EventArgs e) {
            // Forwards each change of the monitored count to OnViewChanged in the base class.
            OnViewChanged();
        }
        #endregion

        #endregion

        #region Disposing

        /// <summary>
        /// Alle benutzen Ressourcen freigeben
        /// </summary>
        /// <param name="disposing">True, wenn managed Ressources freigegeben werden sollen;
        /// ansonsten false.</param>
        protected override void Dispose(bool disposing) {
            // Disposes the designer components only on explicit disposal, then lets the base class
            // release its own resources.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Vom Komponenten Designer generierter Code

        private System.ComponentModel.IContainer components = null;
        private Basis.Windows.Forms.SeparationBar separationBar1;
        private Basis.Windows.Forms.ComboBox cboTaxType;
        private Basis.Windows.Forms.Label lblTaxType;
        private Basis.Windows.Forms.Label lblStatus;
        private Basis.Windows.Forms.ComboBox cboStatus;
        /// <summary>
        /// Set up in InitializeComponent to watch SelectedValueChanged on both combo boxes and to
        /// raise AfterChangeCountChanged when its count changes.
        /// </summary>
        private Basis.Windows.Forms.ChangeMonitoring.ChangeMonitorProvider changeMonitorProvider;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            this.separationBar1 = new Basis.Windows.Forms.SeparationBar();
            this.cboTaxType = new Basis.Windows.Forms.ComboBox();
            this.lblTaxType = new Basis.Windows.Forms.Label();
            this.lblStatus = new Basis.Windows.Forms.Label();
            this.cboStatus = new Basis.Windows.Forms.ComboBox();
            this.changeMonitorProvider = new Basis.Windows.Forms.ChangeMonitoring.ChangeMonitorProvider();
            this.pnlContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlContainer
            // 
            this.pnlContainer.Controls.Add(this.separationBar1);
            this.pnlContainer.Controls.Add(this.cboTaxType);
            this.pnlContainer.Controls.Add(this.lblTaxType);
            this.pnlContainer.Controls.Add(this.lblStatus);
            this.pnlContainer.Controls.Add(this.cboStatus);
            this.pnlContainer.Size = new System.Drawing.Size(429, 128);

            // 
            // separationBar1
            // 
            this.separationBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.separationBar1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.separationBar1.Location = new System.Drawing.Point(3, 3);
            this.separationBar1.Name = "separationBar1";
            this.separationBar1.Size = new System.Drawing.Size(423, 20);
            this.separationBar1.TabIndex = 0;
            this.separationBar1.Text = "Datenansicht";
            // 
            // cboTaxType
            // 
            this.cboTaxType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.changeMonitorProvider.SetChangeEventToMonitor(this.cboTaxType, "SelectedValueChanged");
            this.cboTaxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTaxType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboTaxType.Location = new System.Drawing.Point(63, 56);
            this.cboTaxType.MaxLength = 32767;
            this.changeMonitorProvider.SetMonitor(this.cboTaxType, true);
            this.cboTaxType.Name = "cboTaxType";
            this.cboTaxType.Size = new System.Drawing.Size(363, 21);
            this.cboTaxType.TabIndex = 4;
            this.changeMonitorProvider.SetValueName(this.cboTaxType, "SelectedValue");
            // 
            // lblTaxType
            // 
            this.lblTaxType.AutoSize = true;
            this.lblTaxType.Location = new System.Drawing.Point(6, 59);
            this.lblTaxType.Name = "lblTaxType";
            this.lblTaxType.Size = new System.Drawing.Size(50, 13);
            this.lblTaxType.TabIndex = 3;
            this.lblTaxType.Text = "Steuerart";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Extendee = this.cboStatus;
            this.lblStatus.Location = new System.Drawing.Point(6, 32);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(37, 13);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.Text = "Status";
            // 
            // cboStatus
            // 
            this.cboStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.changeMonitorProvider.SetChangeEventToMonitor(this.cboStatus, "SelectedValueChanged");
            this.cboStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboStatus.Location = new System.Drawing.Point(63, 29);
            this.cboStatus.MaxLength = 32767;
            this.changeMonitorProvider.SetMonitor(this.cboStatus, true);
            this.cboStatus.Name = "cboStatus";
            this.cboStatus.Size = new System.Drawing.Size(363, 21);
            this.cboStatus.TabIndex = 2;
            this.changeMonitorProvider.SetValueName(this.cboStatus, "SelectedValue");
            // 
            // changeMonitorProvider
            // 
            this.changeMonitorProvider.AfterChangeCountChanged += new System.EventHandler(this.changeMonitorProvider_AfterChangeCountChanged);
            // 
            // GeneralPropertiesView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "GeneralPropertiesView";
            this.Size = new System.Drawing.Size(429, 183);
            this.pnlContainer.ResumeLayout(false);
            this.pnlContainer.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
