// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): the base of every node: parameters, messages, results to child nodes, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.BL.Processing.Interfaces;

namespace Thermo.Magellan.BL.Processing
{
    /// <summary>
    /// A node that sends results of type T to the nodes connected below it. On creation every
    /// public parameter field is created and set from its attribute's DefaultValue, as the host
    /// does before the user's settings are applied.
    /// </summary>
    public abstract class ProcessingNode<T> : IProcessingNode
    {
        private readonly List<IResultsSink<T>> _children = new List<IResultsSink<T>>();
        private readonly List<string> _messages = new List<string>();

        protected ProcessingNode()
        {
            ProcessingServices = ProcessingServices.Current;
            foreach (var field in GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                var attribute = (Interfaces.ParameterAttribute)Attribute.GetCustomAttribute(field, typeof(Interfaces.ParameterAttribute));
                if (attribute == null || field.GetValue(this) != null)
                    continue;
                var parameter = Activator.CreateInstance(field.FieldType);
                if (attribute.DefaultValue != null)
                    field.FieldType.GetMethod("ParseValue").Invoke(parameter, new object[] { attribute.DefaultValue });
                field.SetValue(this, parameter);
            }
        }

        public ProcessingServices ProcessingServices { get; set; }

        public int WorkflowID { get; set; }

        private string _nodeScratchDirectory;

        /// <summary>A folder of the node's own for temporary files, made on first use.</summary>
        public string NodeScratchDirectory
        {
            get
            {
                if (_nodeScratchDirectory == null)
                {
                    _nodeScratchDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "node-" + Guid.NewGuid().ToString("N"));
                    System.IO.Directory.CreateDirectory(_nodeScratchDirectory);
                }
                return _nodeScratchDirectory;
            }
            set { _nodeScratchDirectory = value; }
        }

        public int ProcessingNodeNumber { get; set; }

        /// <summary>The messages the node sent to the host's log, in order.</summary>
        public IList<string> Messages { get { return _messages; } }

        public bool IsFinished { get; private set; }

        protected ProcessingNodeLogger NodeLogger { get { return new ProcessingNodeLogger(_messages); } }

        /// <summary>Connects a child node that takes this node's results.</summary>
        public void AddChild(IResultsSink<T> child)
        {
            _children.Add(child);
        }

        public virtual void OnParentNodeFinished(IProcessingNode sender, Interfaces.ResultsArguments eventArgs)
        {
        }

        protected void SendResults(T results)
        {
            foreach (var child in _children)
                child.OnResultsSent(this, results);
        }

        protected void FireProcessingFinishedEvent(Interfaces.ResultsArguments args)
        {
            IsFinished = true;
            foreach (var child in _children.OfType<IProcessingNode>())
                child.OnParentNodeFinished(this, args);
        }

        protected void SendAndLogMessage(string message, bool isGoodToKnow = false)
        {
            lock (_messages)
                _messages.Add(message);
        }

        protected void SendAndLogMessage(string format, params object[] args)
        {
            SendAndLogMessage(string.Format(format, args));
        }

        protected void SendAndLogErrorMessage(string message, bool isGoodToKnow = false)
        {
            lock (_messages)
                _messages.Add(message);
        }

        protected void WriteLogMessage(MessageLevel level, string format, params object[] args)
        {
            lock (_messages)
                _messages.Add(level + ": " + string.Format(format, args));
        }

        protected void SendAndLogWarningMessage(string message, bool isGoodToKnow = false)
        {
            lock (_messages)
                _messages.Add(message);
        }

        protected void ReportSingleStepProgress(double progress, string message)
        {
        }

        protected void ReportTotalProgress(double progress)
        {
        }

        protected void ReportTotalProgressByInputFile(int fileCount, double progress)
        {
        }
    }
}
