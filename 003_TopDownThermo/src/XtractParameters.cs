using ThermoFisher.CommonCore.Xtraction;

namespace TopDown.Thermo
{
    /// <summary>
    /// Settings for <see cref="Xtract"/>, kept as text under string keys. StartMass and EndMass
    /// bound the m/z window that Xtract deconvolutes; the other Xtract settings keep the
    /// engine's own defaults.
    /// </summary>
    public class XtractParameters : ParametersBase
    {
        public const string StartMass = "start_mass";
        public const string EndMass = "end_mass";

        /// <summary>
        /// Initializes a new instance of the <see cref="XtractParameters"/> class with the default
        /// m/z window of 300 to 2000.
        /// </summary>
        public XtractParameters()
        {
            EnsureDefaultValues();
        }

        public override void EnsureDefaultValues()
        {
            SetParameter(StartMass, 300.0, false);
            SetParameter(EndMass, 2000.0, false);
        }

        /// <summary>
        /// Builds a new engine settings object from these parameters, so changes made to it do not
        /// come back here.
        /// </summary>
        public XtractAttribute GetXtractAttributes()
        {
            return new XtractAttribute
            {
                StartMass = GetParameter<double>(StartMass),
                EndMass = GetParameter<double>(EndMass)
            };
        }
    }
}
