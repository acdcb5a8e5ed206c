using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;

namespace DiscovererHost
{
    /// <summary>
    /// Does the host's part for the 008 nodes: finds the node classes, asks the licence service for
    /// each node's licence feature, creates nodes, sets their parameters, connects them, feeds them
    /// and tells them their input is finished. A node whose licence feature is not present is not
    /// created (the stand-in's licence service always answers no).
    /// </summary>
    public class NodeHost
    {
        public NodeHost(string studyDirectory, string workflowName)
        {
            Services = new ProcessingServices();
            Services.CurrentWorkflow.Workflow.Name = workflowName;
            Services.CurrentWorkflow.Workflow.AnalysisDefinition.StudyDefinition.Directory = studyDirectory;
            ProcessingServices.Current = Services;
        }

        public ProcessingServices Services { get; private set; }

        /// <summary>The node classes the host would load: those with a [ProcessingNode] attribute.</summary>
        public static IEnumerable<Type> FindNodeTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The grid value editor derives from WPF, which does not load here; the nodes do not.
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types
                .Where(t => !t.IsAbstract && t.GetCustomAttribute<ProcessingNodeAttribute>() != null)
                .OrderBy(t => t.GetCustomAttribute<ProcessingNodeAttribute>().DisplayName);
        }

        /// <summary>The licence feature the node needs, or null when it needs none.</summary>
        public static string LicenseFeatureOf(Type nodeType)
        {
            var attribute = nodeType.GetCustomAttribute<LicenseFeatureAttribute>();
            return attribute == null ? null : attribute.Feature;
        }

        public bool IsLicensed(Type nodeType)
        {
            var feature = LicenseFeatureOf(nodeType);
            return feature == null || Services.LicenseService.IsFeatureAvailable(feature);
        }

        /// <summary>
        /// Creates the node behind the licence check: returns null (and says why in
        /// <paramref name="refusal"/>) when the node's licence feature is not present.
        /// </summary>
        public T CreateNode<T>(out string refusal) where T : class
        {
            refusal = null;
            if (!IsLicensed(typeof(T)))
            {
                refusal = string.Format("{0}: licence feature {1} is not present; node not run.",
                    typeof(T).GetCustomAttribute<ProcessingNodeAttribute>().DisplayName, LicenseFeatureOf(typeof(T)));
                return null;
            }
            return Activator.CreateInstance<T>();
        }

        /// <summary>Sets a parameter from its text form, as the user's setting would be applied.</summary>
        public static void SetParameter(object node, string fieldName, string value)
        {
            var field = node.GetType().GetField(fieldName);
            var parameter = field.GetValue(node);
            field.FieldType.GetMethod("ParseValue").Invoke(parameter, new object[] { value });
        }

        /// <summary>Feeds spectra to a spectrum node in batches, then tells it its input is finished.</summary>
        public static void Run<TNode>(TNode node, IEnumerable<MassSpectrum> spectra, int batchSize = 250)
            where TNode : IResultsSink<MassSpectrumCollection>, IProcessingNode
        {
            var source = new SourceNode();
            foreach (var batch in spectra.Select((s, i) => new { s, i }).GroupBy(x => x.i / batchSize))
                node.OnResultsSent(source, new MassSpectrumCollection(batch.Select(x => x.s)));
            node.OnParentNodeFinished(source, new ResultsArguments(Thermo.Magellan.BL.Data.DataTypes.MSnSpectra));
        }

        /// <summary>The parent the host stands for when it feeds a node itself.</summary>
        private class SourceNode : IProcessingNode
        {
            public int ProcessingNodeNumber { get { return 0; } }

            public void OnParentNodeFinished(IProcessingNode sender, ResultsArguments eventArgs)
            {
            }
        }
    }
}
