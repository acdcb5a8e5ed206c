using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.ExtensionMethods;
using ThermoFisher.CommonCore.PlotCore;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// The ion map mass spectrum plot control.
    /// </summary>
    public class IonMapSpectrumPlotControl : SpectrumPlotControl
    {
        #region Private Fields

        /// <summary>
        /// The _culture info.
        /// </summary>
        private readonly CultureInfo _cultureInfo;

        /// <summary>
        /// The _number format.
        /// </summary>
        private readonly NumberFormatInfo _numberFormat;

        /// <summary>
        /// The _spec ion map settings.
        /// </summary>
        private readonly IonMapAttribute _specIonMapSettings = new IonMapAttribute();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IonMapSpectrumPlotControl" /> class.
        /// </summary>
        public IonMapSpectrumPlotControl()
        {
            // The culture is captured once, so titles keep this number format even if the current
            // culture changes later.
            this._cultureInfo = CultureInfo.CurrentCulture;
            this._numberFormat = this._cultureInfo.NumberFormat;
            this.InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the scan.
        /// </summary>
        /// <param name="scan">The scan.</param>
        public void SetScan(GraphicsScan scan)
        {
            // SetScans takes an array, so the single scan is wrapped in a one-element array.
            GraphicsScan[] scans = new GraphicsScan[1];
            scans[0] = scan;
            this.Spectrum.SetScans(scans, 1, 1, true, 0, null, null);
            this.Spectrum.AssignCursorInput(this.CursorTranslator);

            this.Spectrum.SetBorderAttributes(true, Color.SlateBlue, true);
            this.Spectrum.SetFontAttributes("Arial", 0.13, 0.16);
            this.Spectrum.SetAxesLabels("m/z", "Abundance", "Abundance", "Abundance", "Abundance");
            this.Spectrum.RangeFull();

            // These defaults remain if the mode matches none of the cases: position 0, mass 0 and
            // an empty name.
            int massLabelPosition = 0;
            double mass = 0;
            if (this._specIonMapSettings != null)
            {
                string massName = string.Empty;
                // Each mode shows the mass it holds fixed: neutral mass for neutral loss, product
                // mass for precursor map, precursor mass for product spectrum. Product uses label
                // position 1 and the two maps use 2.
                switch (this._specIonMapSettings.Mode)
                {
                    case IonMapAttribute.SpecMode.Neutral:
                        massLabelPosition = 2;
                        mass = this._specIonMapSettings.NeutralMass;
                        massName = "Neutral:";
                        break;
                    case IonMapAttribute.SpecMode.Precursor:
                        massLabelPosition = 2;
                        mass = this._specIonMapSettings.ProductMass;
                        massName = "Product:";
                        break;
                    case IonMapAttribute.SpecMode.Product:
                        massLabelPosition = 1;
                        mass = this._specIonMapSettings.PrecursorMass;
                        massName = "Precursor:";
                        break;
                }

                // The extra label and the title both use the same mass chosen above.
                Spectrum.SetExtraLabelSettings(massLabelPosition, mass, this._specIonMapSettings.LabelExtraMass);
                TextBlock tb = this.CreateTitle(massName, mass);
                PlotHeaderManager.SetHeader(HeadingManager.HeaderPosition.Top, tb, false, false);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the title.
        /// </summary>
        /// <param name="massName">Name of the mass.</param>
        /// <param name="mass">The mass.</param>
        /// <returns>A title as a <see cref="TextBlock" />.</returns>
        private TextBlock CreateTitle(string massName, double mass)
        {
            // The title alternates a black name with its dark blue value.
            TextBlock tb = new TextBlock(100, 1, this.Font);
            string label = massName;
            tb.Append(label, 1, Color.Black, false);
            // The mass uses the number format captured in the constructor with the default format
            // string.
            label = mass.ToString(this._numberFormat);
            tb.Append(label, 0.5, Color.DarkBlue, false);

            // The NL name and value are added only when the base value of trace 0 is non-zero.
            double nlCharge = this.Spectrum.BaseForTrace(0);
            if (nlCharge != 0.0)
            {
                label = ControlsResource.NL + ":";
                tb.Append(label, 1, Color.Black, false);
                BaseFormat bf = new BaseFormat(nlCharge);
                label = bf.ValueAsString();
                tb.Append(label, 0.5, Color.DarkBlue, false);
            }

            return tb;
        }

        #endregion

        /// <summary>
        /// Handles the IonMapScanChangedEventHandler event of the ionMapControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="IonMapScanUpdateEventArgs" /> instance containing the event data.</param>
        public void IonMapScanChangedEventHandler(object sender, IonMapScanUpdateEventArgs e)
        {
            // The trace list is cleared first so the new scan replaces the old one rather than
            // being added to it. Invalidate then requests a repaint.
            this.Spectrum.ClearTraceList();
            this.CreateSpectrum(e.Update.Scan);
            this.Invalidate();
        }

        #region Designer Code

        #region Component Designer generated code

        /// <summary>
        /// Disposes resources used by the control.
        /// </summary>
        /// <param name="disposing">
        /// True if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            //
            // IonMapSpectrumPlotControl
            //

            this.AutoScaleMode = AutoScaleMode.Font;
        }

        #endregion

        #endregion
    }
}
