/*
 * Supplies the localized text of the plot controls: one ResourceManager is created on first use
 * and shared, and each static property looks up its own key in the Culture set at read time.
 * Culture can be changed at any time and affects the next read, since no value is cached.
 */
using System.Globalization;
using System.Resources;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// The user-interface strings of the plot controls (menu items and ion-map captions), read
    /// from Properties/ControlsResource.resx.
    /// </summary>
    internal class ControlsResource
    {
        /// <summary>
        /// Null until ResourceManager is first read, then kept for the life of the process.
        /// </summary>
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // The base name must match the embedded resource's full manifest name, or
                    // every GetString call throws MissingManifestResourceException.
                    _resourceManager = new ResourceManager("ThermoFisher.CommonCore.MassSpecPlot.Properties.ControlsResource", typeof(ControlsResource).Assembly);
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// When null, ResourceManager falls back to the current thread's UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Reads the resource on each access and returns null when the key is absent from every
        /// culture.
        /// </summary>
        internal static string CopyToClipboard { get { return ResourceManager.GetString("CopyToClipboard", Culture); } }

        internal static string UndoZoom { get { return ResourceManager.GetString("UndoZoom", Culture); } }

        internal static string RedoZoom { get { return ResourceManager.GetString("RedoZoom", Culture); } }

        internal static string ResetScaling { get { return ResourceManager.GetString("ResetScaling", Culture); } }

        internal static string ProductSpectrum { get { return ResourceManager.GetString("ProductSpectrum", Culture); } }

        internal static string PrecursorMass { get { return ResourceManager.GetString("PrecursorMass", Culture); } }

        internal static string ProductMass { get { return ResourceManager.GetString("ProductMass", Culture); } }

        internal static string NeutralMass { get { return ResourceManager.GetString("NeutralMass", Culture); } }

        internal static string PrecursorMap { get { return ResourceManager.GetString("PrecursorMap", Culture); } }

        internal static string NeutralLossMap { get { return ResourceManager.GetString("NeutralLossMap", Culture); } }

        internal static string NL { get { return ResourceManager.GetString("NL", Culture); } }

        internal static string ExtraMassLabel { get { return ResourceManager.GetString("ExtraMassLabel", Culture); } }
    }
}
