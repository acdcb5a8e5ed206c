using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using ThermoFisher.CommonCore.Data;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// A control that accepts configuration information for a b/yion map plot.
    /// </summary>
    public class IonMapPlotSettingsControl : UserControl
    {
        #region Private Fields

        /// <summary>
        /// The last mode.
        /// </summary>
        private IonMapAttribute.SpecMode lastMode = IonMapAttribute.SpecMode.Product;

        /// <summary>
        /// The last precursor mass.
        /// </summary>
        private double lastPrecursorMass;

        /// <summary>
        /// The last product mass.
        /// </summary>
        private double lastProductMass;

        /// <summary>
        /// The last neutral mass.
        /// </summary>
        private double lastNeutralMass;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The m_precursor mass value.
        /// </summary>
        private TextBox m_precursorMassValue;

        /// <summary>
        /// The m_precursor mass label.
        /// </summary>
        private Label m_precursorMassLabel;

        /// <summary>
        /// The m_product mass value.
        /// </summary>
        private TextBox m_productMassValue;

        /// <summary>
        /// The m_product mass label.
        /// </summary>
        private Label m_productMassLabel;

        /// <summary>
        /// The m_neutral mass value.
        /// </summary>
        private TextBox m_neutralMassValue;

        /// <summary>
        /// The m_neutral mass label.
        /// </summary>
        private Label m_neutralMassLabel;

        /// <summary>
        /// Flag to show product spectrum.
        /// </summary>
        private RadioButton m_productSpectrumRadioButton;

        /// <summary>
        /// Flag to show precursor map.
        /// </summary>
        private RadioButton m_precursorMapRadioButton;

        /// <summary>
        /// Flag to show neutral loss map.
        /// </summary>
        private RadioButton m_neutralLossMapRadioButton;

        /// <summary>
        /// Flag to draw extra label.
        /// </summary>
        private CheckBox m_extraMassLabelCheckBox;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IonMapPlotSettingsControl" /> class.
        /// </summary>
        public IonMapPlotSettingsControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when [ion map settings changed].
        /// </summary>
        public event EventHandler<IonMapSettingEventArgs> IonMapSettingsChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the specified settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void Initialize(IonMapAttribute settings)
        {
            // Setting Checked on a radio button raises its CheckedChanged handler when the value
            // changes. So this switch can store a mass and fire IonMapSettingsChanged for the new
            // mode before the text boxes below are refilled, and that mass is parsed from the old
            // text. A mode matching none of the three cases leaves the buttons as they were.
            switch (settings.Mode)
            {
                case IonMapAttribute.SpecMode.Neutral:
                    this.m_neutralLossMapRadioButton.Checked = true;
                    this.m_precursorMapRadioButton.Checked = false;
                    this.m_productSpectrumRadioButton.Checked = false;
                    break;
                case IonMapAttribute.SpecMode.Precursor:
                    this.m_neutralLossMapRadioButton.Checked = false;
                    this.m_precursorMapRadioButton.Checked = true;
                    this.m_productSpectrumRadioButton.Checked = false;
                    break;
                case IonMapAttribute.SpecMode.Product:
                    this.m_neutralLossMapRadioButton.Checked = false;
                    this.m_precursorMapRadioButton.Checked = false;
                    this.m_productSpectrumRadioButton.Checked = true;
                    break;
            }

            // Called here as well as in the handlers because the handlers run only when a Checked
            // value actually changes.
            this.UpdateAvailableTextBoxes();
            // Assigning Text raises TextChanged. A text box can then send a notification if its
            // value parses, differs from the stored mass and its mode is checked. "F4" gives four
            // decimals, for example 500.25 becomes "500.2500".
            this.m_precursorMassValue.Text = settings.PrecursorMass.ToString("F4", CultureInfo.InvariantCulture);
            this.m_productMassValue.Text = settings.ProductMass.ToString("F4", CultureInfo.InvariantCulture);
            this.m_neutralMassValue.Text = settings.NeutralMass.ToString("F4", CultureInfo.InvariantCulture);
            // The checkbox handler runs only if this changes the value, and then notifies in
            // lastMode.
            this.m_extraMassLabelCheckBox.Checked = settings.LabelExtraMass;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fires the <see cref="IonMapSettingsChanged" /> event.
        /// </summary>
        /// <param name="e">The event args.</param>
        private void OnIonMapSettingsChanged(IonMapSettingEventArgs e)
        {
            // With no subscribers the notification is dropped.
            if (this.IonMapSettingsChanged != null)
            {
                this.IonMapSettingsChanged(this, e);
            }
        }


        /// <summary>
        /// Handles the CheckedChanged event of the productSpectrumRadioButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void productSpectrumRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // This runs when the button is checked and again when it is unchecked. The text boxes
            // are updated both times, but only the checked case notifies.
            this.UpdateAvailableTextBoxes();

            if (this.m_productSpectrumRadioButton.Checked)
            {
                double result;
                // Parsing uses the invariant culture, so "." is the decimal separator and an
                // exponent is accepted. Text that fails to parse, for example "" or "1,234.5",
                // resets the stored mass to 0, so the notification carries 0.
                if (double.TryParse(this.m_precursorMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    this.lastPrecursorMass = result;
                }
                else
                {
                    this.lastPrecursorMass = 0;
                }

                // The mode passed here becomes lastMode for later checkbox notifications.
                this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Product);
            }
        }

        /// <summary>
        /// Handles the CheckedChanged event of the precursorMapRadioButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void PrecursorMapRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateAvailableTextBoxes();

            if (this.m_precursorMapRadioButton.Checked)
            {
                double result;
                // Same rule as the product spectrum handler: unparsable product mass text is sent
                // as 0.
                if (double.TryParse(this.m_productMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    this.lastProductMass = result;
                }
                else
                {
                    this.lastProductMass = 0;
                }

                this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Precursor);
            }
        }


        /// <summary>
        /// Handles the CheckedChanged event of the neutralLossMapRadioButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void NeutralLossMapRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateAvailableTextBoxes();

            if (this.m_neutralLossMapRadioButton.Checked)
            {
                double result;
                // Same rule as the product spectrum handler: unparsable neutral mass text is sent
                // as 0.
                if (double.TryParse(this.m_neutralMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    this.lastNeutralMass = result;
                }
                else
                {
                    this.lastNeutralMass = 0;
                }

                this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Neutral);
            }
        }


        /// <summary>
        /// Updates the available text boxes.
        /// </summary>
        private void UpdateAvailableTextBoxes()
        {
            // Each mass box is enabled only for the mode that uses it. Precursor mass goes with
            // product spectrum, product mass with precursor map, and neutral mass with neutral
            // loss map.
            this.m_precursorMassLabel.Enabled = this.m_productSpectrumRadioButton.Checked;
            this.m_precursorMassValue.Enabled = this.m_productSpectrumRadioButton.Checked;

            this.m_productMassLabel.Enabled = this.m_precursorMapRadioButton.Checked;
            this.m_productMassValue.Enabled = this.m_precursorMapRadioButton.Checked;

            this.m_neutralMassLabel.Enabled = this.m_neutralLossMapRadioButton.Checked;
            this.m_neutralMassValue.Enabled = this.m_neutralLossMapRadioButton.Checked;
        }


        /// <summary>
        /// Handles the TextChanged event of the precursorMassValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void PrecursorMassValueTextChanged(object sender, EventArgs e)
        {
            double result;
            // Unparsable text, for example an empty box while typing, is ignored here and keeps
            // the previous stored mass. The radio handlers reset it to 0 instead.
            if (double.TryParse(this.m_precursorMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                // The comparison is exact, so changing "500" to "500.0" sends nothing. The mass is
                // stored even when its mode is not checked.
                bool massChanged = result != this.lastPrecursorMass;
                this.lastPrecursorMass = result;
                if (this.m_productSpectrumRadioButton.Checked & massChanged)
                {
                    this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Product);
                }
            }
        }

        #endregion

        /// <summary>
        /// Handles the TextChanged event of the productMassValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void productMassValue_TextChanged(object sender, EventArgs e)
        {
            double result;
            // Same rule as the precursor box: store any parsed value, notify only if it changed
            // and precursor map is checked.
            if (double.TryParse(this.m_productMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                bool massChanged = result != this.lastProductMass;
                this.lastProductMass = result;
                if (this.m_precursorMapRadioButton.Checked & massChanged)
                {
                    this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Precursor);
                }
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the neutralMassValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void neutralMassValue_TextChanged(object sender, EventArgs e)
        {
            double result;
            // Same rule as the precursor box: store any parsed value, notify only if it changed
            // and neutral loss map is checked.
            if (double.TryParse(this.m_neutralMassValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                bool massChanged = result != this.lastNeutralMass;
                this.lastNeutralMass = result;
                if (this.m_neutralLossMapRadioButton.Checked & massChanged)
                {
                    this.SendIonMapSettingsNotification(IonMapAttribute.SpecMode.Neutral);
                }
            }
        }

        /// <summary>
        /// Handles the CheckedChanged event of the extraMassLabelCheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void extraMassLabelCheckBoxChanged_CheckedChanged(object sender, EventArgs e)
        {
            // This uses the mode of the latest notification, which is Product until another mode
            // has been sent.
            this.SendIonMapSettingsNotification();
        }

        /// <summary>
        /// Sends the ion map settings notification.
        /// </summary>
        private void SendIonMapSettingsNotification()
        {
            this.SendIonMapSettingsNotification(this.lastMode);
        }

        /// <summary>
        /// Sends the ion map settings notification.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void SendIonMapSettingsNotification(IonMapAttribute.SpecMode mode)
        {
            // Each notification builds a new attribute carrying all three stored masses, not only
            // the one for the mode.
            IonMapAttribute ionMapAttribute = new IonMapAttribute();
            ionMapAttribute.Mode = mode;
            // Recording the mode here makes it the mode later used for checkbox changes.
            this.lastMode = mode;
            ionMapAttribute.LabelExtraMass = this.m_extraMassLabelCheckBox.Checked;
            ionMapAttribute.PrecursorMass = this.lastPrecursorMass;
            ionMapAttribute.ProductMass = this.lastProductMass;
            ionMapAttribute.NeutralMass = this.lastNeutralMass;

            IonMapSettingEventArgs ionMapSettingEventArgs = new IonMapSettingEventArgs(ionMapAttribute);
            this.OnIonMapSettingsChanged(ionMapSettingEventArgs);
        }

        #region Designer Code

        #region Component Designer generated code

        /// <summary>
        /// Disposes resources used by the control.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_productSpectrumRadioButton = new RadioButton();
            this.m_precursorMassLabel = new Label();
            this.m_precursorMassValue = new TextBox();
            this.m_precursorMapRadioButton = new RadioButton();
            this.m_productMassLabel = new Label();
            this.m_productMassValue = new TextBox();
            this.m_neutralLossMapRadioButton = new RadioButton();
            this.m_neutralMassLabel = new Label();
            this.m_neutralMassValue = new TextBox();
            this.m_extraMassLabelCheckBox = new CheckBox();
            this.SuspendLayout();
            //
            // productSpectrumRadioButton
            //
            this.m_productSpectrumRadioButton.AutoSize = true;
            this.m_productSpectrumRadioButton.Location = new Point(3, 5);
            this.m_productSpectrumRadioButton.Name = "m_productSpectrumRadioButton";
            this.m_productSpectrumRadioButton.Size = new Size(146, 21);
            this.m_productSpectrumRadioButton.TabIndex = 6;
            this.m_productSpectrumRadioButton.Text = ControlsResource.ProductSpectrum + ":";
            this.m_productSpectrumRadioButton.CheckedChanged += new EventHandler(this.productSpectrumRadioButton_CheckedChanged);
            //
            // precursorMassLabel
            //
            this.m_precursorMassLabel.AutoSize = true;
            this.m_precursorMassLabel.Location = new Point(3, 29);
            this.m_precursorMassLabel.Name = "m_precursorMassLabel";
            this.m_precursorMassLabel.Size = new Size(111, 17);
            this.m_precursorMassLabel.TabIndex = 6;
            this.m_precursorMassLabel.Text = ControlsResource.PrecursorMass + ":";
            //
            // precursorMassValue
            //
            this.m_precursorMassValue.Location = new Point(120, 26);
            this.m_precursorMassValue.Name = "m_precursorMassValue";
            this.m_precursorMassValue.Size = new Size(69, 22);
            this.m_precursorMassValue.TabIndex = 5;
            this.m_precursorMassValue.Text = "2";
            this.m_precursorMassValue.TextChanged += new EventHandler(this.PrecursorMassValueTextChanged);
            //
            // precursorMapRadioButton
            //
            this.m_precursorMapRadioButton.AutoSize = true;
            this.m_precursorMapRadioButton.Location = new Point(3, 54);
            this.m_precursorMapRadioButton.Name = "m_precursorMapRadioButton";
            this.m_precursorMapRadioButton.Size = new Size(126, 21);
            this.m_precursorMapRadioButton.TabIndex = 6;
            this.m_precursorMapRadioButton.Text = ControlsResource.PrecursorMap + ":";
            this.m_precursorMapRadioButton.CheckedChanged += new EventHandler(this.PrecursorMapRadioButtonCheckedChanged);
            //
            // productMassLabel
            //
            this.m_productMassLabel.AutoSize = true;
            this.m_productMassLabel.Location = new Point(16, 78);
            this.m_productMassLabel.Name = "m_productMassLabel";
            this.m_productMassLabel.Size = new Size(98, 17);
            this.m_productMassLabel.TabIndex = 6;
            this.m_productMassLabel.Text = ControlsResource.ProductMass + ":";
            //
            // productMassValue
            //
            this.m_productMassValue.Location = new Point(120, 75);
            this.m_productMassValue.Name = "m_productMassValue";
            this.m_productMassValue.Size = new Size(69, 22);
            this.m_productMassValue.TabIndex = 5;
            this.m_productMassValue.Text = "2";
            this.m_productMassValue.TextChanged += new EventHandler(this.productMassValue_TextChanged);
            //
            // neutralLossMapRadioButton
            //
            this.m_neutralLossMapRadioButton.AutoSize = true;
            this.m_neutralLossMapRadioButton.Location = new Point(3, 103);
            this.m_neutralLossMapRadioButton.Name = "m_neutralLossMapRadioButton";
            this.m_neutralLossMapRadioButton.Size = new Size(144, 21);
            this.m_neutralLossMapRadioButton.TabIndex = 6;
            this.m_neutralLossMapRadioButton.Text = ControlsResource.NeutralLossMap + ":";
            this.m_neutralLossMapRadioButton.CheckedChanged += new EventHandler(this.NeutralLossMapRadioButtonCheckedChanged);
            //
            // neutralMassLabel
            //
            this.m_neutralMassLabel.AutoSize = true;
            this.m_neutralMassLabel.Location = new Point(19, 127);
            this.m_neutralMassLabel.Name = "m_neutralMassLabel";
            this.m_neutralMassLabel.Size = new Size(95, 17);
            this.m_neutralMassLabel.TabIndex = 6;
            this.m_neutralMassLabel.Text = ControlsResource.NeutralMass + ":";
            //
            // neutralMassValue
            //
            this.m_neutralMassValue.Location = new Point(120, 124);
            this.m_neutralMassValue.Name = "m_neutralMassValue";
            this.m_neutralMassValue.Size = new Size(69, 22);
            this.m_neutralMassValue.TabIndex = 5;
            this.m_neutralMassValue.Text = "2";
            this.m_neutralMassValue.TextChanged += new EventHandler(this.neutralMassValue_TextChanged);
            //
            // extraMassLabelCheckBox
            //
            this.m_extraMassLabelCheckBox.AutoSize = true;
            this.m_extraMassLabelCheckBox.Location = new Point(6, 163);
            this.m_extraMassLabelCheckBox.Name = "m_extraMassLabelCheckBox";
            this.m_extraMassLabelCheckBox.Size = new Size(138, 21);
            this.m_extraMassLabelCheckBox.TabIndex = 6;
            this.m_extraMassLabelCheckBox.Text = ControlsResource.ExtraMassLabel;
            this.m_extraMassLabelCheckBox.CheckedChanged += new EventHandler(this.extraMassLabelCheckBoxChanged_CheckedChanged);
            //
            // IonMapPlotSettingsControl
            //
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_productSpectrumRadioButton);
            this.Controls.Add(this.m_precursorMassLabel);
            this.Controls.Add(this.m_precursorMassValue);
            this.Controls.Add(this.m_extraMassLabelCheckBox);
            this.Controls.Add(this.m_precursorMapRadioButton);
            this.Controls.Add(this.m_neutralMassValue);
            this.Controls.Add(this.m_productMassLabel);
            this.Controls.Add(this.m_neutralMassLabel);
            this.Controls.Add(this.m_productMassValue);
            this.Controls.Add(this.m_neutralLossMapRadioButton);
            this.Name = "IonMapPlotSettings";
            this.Size = new Size(197, 198);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
